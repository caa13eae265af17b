/*
 * Lists products by category from the ProductInfoAttribute entries on the assembly that contains
 * Product. Initialize must run first: it takes every Category enum value and caches its products,
 * sorted by name. Suppressed and USB-only products are left out of the cache. GetItemsInCategory
 * only reads that cache. GetDeviceProductInfoForId queries the attributes on every call, includes
 * USB-only products, and returns null when no id matches. Category display data comes from the
 * CategoryAttribute on each enum member.
 */
using System;
using AlvoRia.Models.Products;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlvoRia.Products;

namespace AlvoRia.Services.Products
{
    public class ProductService : IProductService
    {
        public IReadOnlyCollection<Category> Categories { get; private set; }

        private Dictionary<Category, IEnumerable<ProductInfo>> productsPerCategory;

        public void Initialize()
        {
            productsPerCategory = new Dictionary<Category, IEnumerable<ProductInfo>>();
            Categories = GetCategories().ToList();
            foreach (var cat in Categories)
            {
                // ToList evaluates each category's query once here, so later reads do not reflect
                // over the assembly again.
                productsPerCategory.Add(cat, InternalGetItemsInCategory(cat).ToList());
            }
        }

        public IEnumerable<ProductInfo> GetItemsInCategory(Category category) => productsPerCategory[category];

        public CategoryInfo GetCategoryInfo(Category category)
        {
            var enumType = typeof(Category);

            // GetMember finds members by name; the DeclaringType filter keeps the enum field
            // itself.
            var memInfo = enumType.GetMember(category.ToString()).FirstOrDefault(m => m.DeclaringType == enumType);
            var attribut = memInfo.GetCustomAttribute<CategoryAttribute>();

            return new CategoryInfo(attribut.Name, attribut.Icon, attribut.Order, category);
        }

        private IEnumerable<Category> GetCategories() => (Category[])Enum.GetValues(typeof(Category));

        private IEnumerable<ProductInfo> InternalGetItemsInCategory(Category category) =>
            typeof(Product).GetTypeInfo().Assembly.GetCustomAttributes<ProductInfoAttribute>()
            .Where(pi => !pi.IsSuppressed && !pi.HasOnlyUSBSupport).Select(pi => pi.ProductInfo)
            .Where(pi => pi.Category == category).OrderBy(pi => pi.Name);

        public ProductInfo GetDeviceProductInfoForId(int id) =>
            typeof(Product).GetTypeInfo().Assembly.GetCustomAttributes<ProductInfoAttribute>()
            .Where(pi => !pi.IsSuppressed).Select(pi => pi.ProductInfo)
            .Where(pi => pi.Id == id).FirstOrDefault();
    }
}
