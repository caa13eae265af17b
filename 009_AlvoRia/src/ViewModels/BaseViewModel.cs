/*
 * Declares two view model traits: a click action that takes an object, and configuration from a
 * serialized string.
 */
using System;

namespace AlvoRia.ViewModels
{
    public interface IClickable
    {
        Action<object> OnClick { get; }
    }

    public interface IConfigurableViewModel
    {
        void Configure(string serializedConfig);
    }
}
