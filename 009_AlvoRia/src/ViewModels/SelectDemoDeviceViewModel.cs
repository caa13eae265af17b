using System;
using System.Collections.Generic;
using System.Linq;
using ValviMex.Localization;
using ValviMex.MessengerHub;
using AlvoRia.Messages;
using AlvoRia.Models.Products;
using AlvoRia.Services.App;
using AlvoRia.Services.ComInterfaces;
using AlvoRia.Services.Products;
using AlvoRia.ViewModels.Controls;
using AlvoRia.ViewModels.Scan;

namespace AlvoRia.ViewModels
{
    /// <summary>
    /// One product in the demo list; a click opens it as a demo unit.
    /// </summary>
    public class DemoDeviceItemViewModel : IIconTextViewModel, IClickable
    {
        public ProductInfo ProductInfo { get; set; }
        public string Text => ProductInfo.Name;
        public string Icon => ProductInfo.Icon;
        public Action<object> OnClick { get; set; }
    }

    /// <summary>
    /// The demo tab: every product by category. Picking one connects to a demo unit of that
    /// product, which answers without hardware.
    /// </summary>
    public class SelectDemoDeviceViewModel : ViewModel
    {
        private readonly IProductService productService;
        private readonly IApp app;
        private readonly ILocalizer localizer;
        private readonly IMessengerHub messengerHub;

        /// <summary>
        /// Category headers (HeaderViewModel), each followed by its products (DemoDeviceItemViewModel).
        /// </summary>
        public List<object> Items { get; } = new List<object>();

        public SelectDemoDeviceViewModel(IProductService productService, IApp app, ILocalizer localizer, IMessengerHub messengerHub)
        {
            this.productService = productService;
            this.app = app;
            this.localizer = localizer;
            this.messengerHub = messengerHub;
        }

        /// <summary>
        /// Categories without products get no header.
        /// </summary>
        protected override void OnPrepare()
        {
            Title = localizer["DEMO"];
            productService.Initialize();
            foreach (var category in productService.Categories)
            {
                var products = productService.GetItemsInCategory(category).ToList();
                if (products.Count == 0)
                {
                    continue;
                }

                Items.Add(new HeaderViewModel { Header = localizer[productService.GetCategoryInfo(category).Name] });
                Items.AddRange(products.Select(p => new DemoDeviceItemViewModel { ProductInfo = p, OnClick = OnDemoDeviceClicked }));
            }
        }

        private void OnDemoDeviceClicked(object item)
        {
            app.EnterProductScope(DeviceInfo.GetOfflineDevice(((DemoDeviceItemViewModel)item).ProductInfo), typeof(PhonyComIf));
            messengerHub.PublishAsync(this, new PushViewModelMessage(typeof(ConnectionViewModel)));
        }
    }
}
