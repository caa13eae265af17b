/*
 * Defines an attribute that tags fields with a display name, icon and sort order. It also defines
 * a read-only record that carries those same three values together with the Category value they
 * describe.
 */
using System;
using ValviMex.Localization;

namespace AlvoRia.Models.Products
{
	[AttributeUsage(AttributeTargets.Field)]
	public class CategoryAttribute: Attribute
	{
		public int Order { get; set; }
		public string Name { get; set; }
		public string Icon { get; set; }

		/// <summary>
		/// The arguments come in the order name, icon, order, which differs from the order the
		/// properties are declared in.
		/// </summary>
		public CategoryAttribute(string name, string icon, int order)
		{
			Name = name;
			Icon = icon;
			Order = order;
		}
	}

	public class CategoryInfo
	{
		public string Name { get; private set; }
		public string Icon { get; private set; }
		public int Order { get; private set; }
		public Category Category { get; private set; }

		public CategoryInfo(string name, string icon, int order, Category category)
		{
			Name = name;
			Icon = icon;
			Order = order;
			Category = category;
		}
	}
}
