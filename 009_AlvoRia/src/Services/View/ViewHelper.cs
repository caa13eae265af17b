/*
 * Uses reflection to find the view type that declares it shows a given view model, through its
 * IViewModelView<T> interface.
 */
using System;
using System.Linq;
using System.Reflection;
using AlvoRia.Models;
using AlvoRia.ViewModels;

namespace AlvoRia.Services.View
{
	public class ViewHelper
	{
		private static  Type FindImplementationType(Type t)
		{
            return t.GetInterfaces().
				Where(x => 
				x.IsGenericType && 
				x.GetGenericTypeDefinition() == typeof(IViewModelView<>)).
				SelectMany(x => x.GenericTypeArguments).FirstOrDefault(x => typeof(ViewModel).IsAssignableFrom(x));
		}

		public static Type GetViewTypeFromViewModelType(Assembly assembly, Type vmType)
		{
            var types = assembly.GetTypes();

			// Single throws InvalidOperationException when no type, or more than one type, in the
			// assembly maps to vmType.
			var t = types.Single(t =>
			{
				if (!Equals(FindImplementationType(t), vmType))
                {
					return false;
                }

				return true;
			});
			return t;
		}
	}
}
