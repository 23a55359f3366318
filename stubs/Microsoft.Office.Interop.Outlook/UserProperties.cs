// Stand-in for the user-property collection of the Microsoft Outlook COM interop assembly
// (Microsoft.Office.Interop.Outlook): an in-memory list on its mail item. Only the members the callers use.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class UserProperties : MarshalByRefObject
    {
        private readonly List<UserProperty> _properties = new List<UserProperty>();

        /// <summary>The property of that name (names match case-insensitively), or null.</summary>
        public UserProperty Find(string name, object custom)
        {
            return _properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public UserProperty Add(string name, OlUserPropertyType type)
        {
            var property = new UserProperty(this, name);
            _properties.Add(property);
            return property;
        }

        internal void Remove(UserProperty property)
        {
            _properties.Remove(property);
        }
    }
}
