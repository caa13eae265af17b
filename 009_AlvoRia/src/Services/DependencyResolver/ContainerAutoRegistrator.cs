/*
 * Populates a Unity container from attributes found by reflection on an assembly. RegisterAssembly
 * maps each exported type carrying a DependencyRegistrationAttribute to its declared interface
 * with the chosen lifetime. RegisterProducts registers each product type from assembly-level
 * ProductInfoAttributes as a named IProduct. RegisterDeviceResolutions registers types under
 * context names and adds one factory per resolved interface that picks the implementation by the
 * current product's type name. That path therefore needs an IProduct to be resolvable whenever
 * such an interface is resolved.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using AlvoRia.Extensions.IEnumerable;
using AlvoRia.Services.DependencyResolver;
using Unity;
using Unity.Lifetime;

namespace AlvoRia.Services.DependencyResolver
{
    public class ContainerAutoRegistrator
    {
        private const string LogTag = "ContainerAutoRegistrator";

        private IUnityContainer container;

        public ContainerAutoRegistrator(IUnityContainer container)
        {
            this.container = container;
        }

        public void RegisterAssembly(Assembly assembly)
        {
            assembly.ExportedTypes
                .Where(t => t.GetTypeInfo().GetCustomAttribute<DependencyRegistrationAttribute>() != null)
                .ForEach(t =>
                {
                    var drAttr = t.GetTypeInfo().GetCustomAttribute<DependencyRegistrationAttribute>();
                    // A RegistrationMethod outside the four handled cases registers nothing,
                    // without error.
                    switch (drAttr.RegistrationMethod)
                    {
                        case DependencyRegistrationMethod.Instance:
                            container.RegisterType(drAttr.InterfaceType, t);
                            break;
                        case DependencyRegistrationMethod.Singleton:
                            container.RegisterSingleton(drAttr.InterfaceType, t);
                            break;
                        case DependencyRegistrationMethod.ContainerControlled:
                            container.RegisterType(drAttr.InterfaceType, t, new ContainerControlledLifetimeManager());
                            break;
                        case DependencyRegistrationMethod.HierarchicalLifetimeManager:
                            container.RegisterType(drAttr.InterfaceType, t, new HierarchicalLifetimeManager());
                            break;
                    }
                });
        }

        public void RegisterProducts(Assembly assembly)
        {
            assembly.GetCustomAttributes<ProductInfoAttribute>()
                .ForEach(piAttr =>
                {
                    // Named by the type's simple name; e.g. a product class Foo is resolved with
                    // the name "Foo", which is the key ResolveWithProductContextName later uses.
                    container.RegisterType(
                        typeof (Models.Products.IProduct),
                        piAttr.ProductType,
                        piAttr.ProductType.Name);
                });
        }

        public void RegisterDeviceResolutions(Assembly assembly)
        {
            assembly.ExportedTypes
                .Where(t => t.GetCustomAttributes<ContextResolutionAttribute>().Count() != 0)
                .ForEach(t => RegisterTypeForContextResolve(t));
        }

        private void RegisterTypeForContextResolve(Type type)
        {
            // A type may carry several ContextResolutionAttributes, giving one named registration
            // per attribute.
            type.GetCustomAttributes<ContextResolutionAttribute>()
                .ForEach(crAttr =>
                {
                    // Register the resolves factory type (if not already)
                    RegisterContextDependency(type, crAttr);
                });
        }

        private void RegisterContextDependency(Type type, ContextResolutionAttribute crAttr)
        {
            // This factory will resolve the current loaded device
            RegisterContextDependencyFactory(crAttr.ResolvesType);

            // Register the type (will depend on the factory type which was registered above)
            container.RegisterType(
                crAttr.ResolvesType,
                type,
                crAttr.Context,
                new HierarchicalLifetimeManager());
        }

        private void RegisterContextDependencyFactory(Type typeFrom)
        {
            // Checks only for the unnamed registration, so the factory is added once per interface
            // even when many types resolve it in different contexts.
            if (IsTypeRegisteredWithName(typeFrom, null))
            {
                return;
            }

            // With a hierarchical lifetime, each container or child container keeps its own
            // resolved instance.
            container.RegisterFactory(
                typeFrom,
                f => ResolveWithProductContextName(f, typeFrom),
                new HierarchicalLifetimeManager());
        }

        private bool IsTypeRegisteredWithName(Type typeFrom, string name)
        {
            // Scans all registrations linearly; a null name matches the default registration.
            return container.Registrations.Where(r => r.Name == name && r.RegisteredType == typeFrom).Count() != 0;
        }

        private object ResolveWithProductContextName(IUnityContainer container, Type typeFrom)
        {
            // Resolving the unnamed interface resolves the current IProduct, reads its product
            // type name and returns the registration with that name; e.g. a product of type X
            // yields the implementation registered with Context "X".
            var currDeviceTypeName = container.Resolve<Models.Products.IProduct>().DeviceInfo.ProductInfo.ProductType.Name;
            return container.Resolve(typeFrom, currDeviceTypeName);
        }
    }
}
