/*
 * Property attribute carrying a body key plus NameLess and Ignore flags. The request classes here
 * write it as Body("key", false), which binds to the string constructor with Ignore set to false.
 */
using System;

namespace ValviMex.eConnect.MobileClientApi
{
	[AttributeUsage(AttributeTargets.Property)]
	internal class BodyAttribute : Attribute
	{
		public string Key { get; set; }
		public bool NameLess { get; set; }
		public bool Ignore { get; set; }

		public BodyAttribute()
		{

		}
		public BodyAttribute(string key, bool ignore = false)
		{
			Key = key;
			Ignore = ignore;
		}
		public BodyAttribute(bool nameLess, bool ignore = false)
		{
			NameLess = nameLess;
			Ignore = ignore;
		}
	}
}
