using System;
using System.Linq;
using System.Reflection;
using AlvoRia.ComInterfaces;
using AlvoRia.Models.Products;
using Unity;

namespace AlvoRia.Services.App
{
    /// <summary>
    /// Holds the app's Unity container and, while a device is connected, a child container for its
    /// product scope with the current product and communication interface.
    /// </summary>
    public class IocManager
    {
        private readonly IUnityContainer rootContainer;

        public IUnityContainer UnityContainer { get; private set; }
        public IComIf comIf;
        public IProduct device;

        public IocManager()
        {
            rootContainer = new UnityContainer();
            UnityContainer = rootContainer;
        }

        public T Resolve<T>()
        {
            return UnityContainer.Resolve<T>();
        }

        /// <summary>
        /// Sets every field and property marked [Inject] from the container.
        /// </summary>
        public void Inject(object target)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(flags | BindingFlags.DeclaredOnly).Where(f => f.GetCustomAttribute<InjectAttribute>() != null))
                {
                    field.SetValue(target, UnityContainer.Resolve(field.FieldType));
                }
                foreach (var property in type.GetProperties(flags | BindingFlags.DeclaredOnly).Where(p => p.GetCustomAttribute<InjectAttribute>() != null))
                {
                    property.SetValue(target, UnityContainer.Resolve(property.PropertyType));
                }
            }
        }

        /// <summary>
        /// Leaves any open scope, then creates the product of deviceInfo and the communication
        /// interface of comIfType in a new child container.
        /// </summary>
        public void EnterProductScope(DeviceInfo deviceInfo, Type comIfType)
        {
            LeaveProductScope();
            UnityContainer = rootContainer.CreateChildContainer();
            device = (IProduct)UnityContainer.Resolve(deviceInfo.ProductInfo.ProductType);
            device.SetDeviceInfo(deviceInfo);
            comIf = (IComIf)UnityContainer.Resolve(comIfType);
        }

        public void LeaveProductScope()
        {
            if (UnityContainer != rootContainer)
            {
                UnityContainer.Dispose();
                UnityContainer = rootContainer;
            }
            comIf = null;
            device = null;
        }
    }
}
