/*
 * Property attribute that carries only a key; the parameterless constructor leaves Key null.
 */
using System;
namespace ValviMex.eConnect.MobileClientApi
{
	[AttributeUsage(AttributeTargets.Property)]
	internal class QueryAttribute : Attribute
	{
		public string Key { get; set; }

		public QueryAttribute()
		{

		}

		public QueryAttribute(string key)
		{
			Key = key;
		}
	}
}
