using System.Collections.Generic;
using AlvoRia.Models.Products;

namespace AlvoRia.Services.Products
{
    public interface IProductService
    {
        CategoryInfo GetCategoryInfo(Category category);
        IEnumerable<ProductInfo> GetItemsInCategory(Category category);
        IReadOnlyCollection<Category> Categories { get; }

        /// <summary>
        /// Lookup by numeric product id, as opposed to the Category-based queries above.
        /// </summary>
        ProductInfo GetDeviceProductInfoForId(int id);

        /// <summary>
        /// Trigger a lazy load initialization of internal data.
        /// </summary>
        void Initialize();
    }
}
