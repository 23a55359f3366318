// Stand-in for Microsoft.Web.Administration's configuration elements, sections and collections (see
// ServerManager.cs): each wraps an element of the XML store. An element knows its attributes and their defaults
// (the schema); reading or writing an attribute outside it throws, as IIS does for a setting its schema lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ConfigurationElement
    {
        private readonly XElement _element;
        private readonly object[] _schema;

        /// <param name="schema">attribute name, default value, name, default, ...</param>
        internal ConfigurationElement(XElement element, params object[] schema)
        {
            _element = element;
            _schema = schema;
        }

        internal XElement Element { get { return _element; } }

        internal virtual XElement Node(bool create)
        {
            return _element;
        }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }

        public ConfigurationAttribute GetAttribute(string attributeName)
        {
            return new ConfigurationAttribute(attributeName, GetAttributeValue(attributeName));
        }

        public object GetAttributeValue(string attributeName)
        {
            var defaultValue = Default(attributeName);
            var node = Node(false);
            var text = node == null ? null : (string)node.Attribute(attributeName);
            if (text == null)
                return defaultValue;
            if (defaultValue is bool) return bool.Parse(text);
            if (defaultValue is int) return int.Parse(text, CultureInfo.InvariantCulture);
            if (defaultValue is long) return long.Parse(text, CultureInfo.InvariantCulture);
            if (defaultValue is TimeSpan) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (defaultValue is Enum) return Enum.Parse(defaultValue.GetType(), text);
            return text;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            // Flag and enum settings read back as int (as IIS hands them out) are kept as their number.
            if (Default(attributeName) is int)
                value = Convert.ToInt32(value);
            Node(true).SetAttributeValue(attributeName, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        internal T Get<T>(string attributeName)
        {
            return (T)GetAttributeValue(attributeName);
        }

        internal XElement Child(string name)
        {
            var child = _element.Element(name);
            if (child == null)
                _element.Add(child = new XElement(name));
            return child;
        }

        private object Default(string attributeName)
        {
            for (int i = 0; i < _schema.Length; i += 2)
                if ((string)_schema[i] == attributeName)
                    return _schema[i + 1];
            throw new ArgumentException(string.Format("Unrecognized attribute '{0}' on <{1}>.", attributeName, _element == null ? "section" : _element.Name.LocalName));
        }
    }

    public sealed class ConfigurationAttribute
    {
        internal ConfigurationAttribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    /// <summary>
    /// A section at a location path ("site/app"), kept as &lt;location path="..."&gt; under the store's root; the
    /// location and section elements are only written once a value is set.
    /// </summary>
    public sealed class ConfigurationSection : ConfigurationElement
    {
        private static readonly Dictionary<string, object[]> Schemas = new Dictionary<string, object[]>
        {
            { "system.webServer/security/access", new object[] { "sslFlags", 0 } },
            { "system.webServer/security/authentication/anonymousAuthentication", new object[] { "enabled", true } },
            { "system.webServer/security/authentication/windowsAuthentication", new object[] { "enabled", false } },
        };

        private readonly XElement _root;
        private readonly string _sectionPath;
        private readonly string _locationPath;

        internal ConfigurationSection(XElement root, string sectionPath, string locationPath)
            : base(null, Schemas.TryGetValue(sectionPath, out var schema) ? schema : new object[0])
        {
            _root = root;
            _sectionPath = sectionPath;
            _locationPath = locationPath;
        }

        internal static IEnumerable<XElement> Locations(XElement root, string locationPath)
        {
            return root.Elements("location").Where(l => string.Equals((string)l.Attribute("path"), locationPath, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        internal override XElement Node(bool create)
        {
            var node = Locations(_root, _locationPath).FirstOrDefault();
            if (node == null && create)
                _root.Add(node = new XElement("location", new XAttribute("path", _locationPath)));
            foreach (var name in _sectionPath.Split('/'))
            {
                if (node == null)
                    return null;
                var next = node.Element(name);
                if (next == null && create)
                    node.Add(next = new XElement(name));
                node = next;
            }
            return node;
        }
    }

    public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private readonly XElement _parent;
        private readonly string _tag;

        internal ConfigurationElementCollectionBase(XElement parent, string tag)
        {
            _parent = parent;
            _tag = tag;
        }

        internal abstract T Wrap(XElement element);

        public T this[int index] { get { return this.ElementAt(index); } }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        public void Clear()
        {
            _parent.Elements(_tag).Remove();
        }

        internal T Add(XElement element)
        {
            _parent.Add(element);
            return Wrap(element);
        }

        internal T Named(string name)
        {
            return this.FirstOrDefault(e => string.Equals((string)e.Element.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _parent.Elements(_tag).Select(Wrap).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
