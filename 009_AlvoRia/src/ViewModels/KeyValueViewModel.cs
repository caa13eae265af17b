/*
 * Plain data holder for a key and a value, with the key visible by default.
 */
using System.Security;

namespace AlvoRia.ViewModels
{
    public class KeyValueViewModel
    {
        public string Key { get; set;  }
        public bool IsKeyVisible { get; set; } = true;
        public string Value { get; set; }
    }
}
