using System;

namespace AlvoRia
{
    /// <summary>
    /// How ContainerAutoRegistrator registers a type; the second names of a value are the ones some
    /// callers use.
    /// </summary>
    public enum DependencyRegistrationMethod
    {
        Instance,
        Transient = Instance,
        Singleton,
        RegisterAsSingleton = Singleton,
        ActivityLifeCycleCallbacks = Singleton,
        ContainerControlled,
        HierarchicalLifetimeManager
    }

    /// <summary>
    /// Registers the type under InterfaceType when its assembly is auto-registered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DependencyRegistrationAttribute : Attribute
    {
        public Type InterfaceType { get; }
        public DependencyRegistrationMethod RegistrationMethod { get; }

        public DependencyRegistrationAttribute(Type interfaceType, DependencyRegistrationMethod registrationMethod = DependencyRegistrationMethod.Instance)
        {
            InterfaceType = interfaceType;
            RegistrationMethod = registrationMethod;
        }
    }

    /// <summary>
    /// Registers the type as ResolvesType for the product named by Context, the name of a product
    /// type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ContextResolutionAttribute : Attribute
    {
        public Type ResolvesType { get; }
        public string Context { get; }

        public ContextResolutionAttribute(Type resolvesType, Type productType)
        {
            ResolvesType = resolvesType;
            Context = productType.Name;
        }
    }
}
