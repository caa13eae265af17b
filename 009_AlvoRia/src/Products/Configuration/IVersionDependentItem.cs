using System;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// Something of a parameter definition that exists only on some firmware and hardware
    /// versions.
    /// </summary>
    public interface IVersionDependentItem
    {
        bool IsWithinVersionRange(Version fwVersion, int hwVersion);
    }
}
