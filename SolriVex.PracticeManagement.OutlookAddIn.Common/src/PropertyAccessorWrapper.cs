using System;
using System.Globalization;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// Reads and writes the SolriVex properties of an Outlook item. They are text user properties, as
    /// EmailUserProperty keeps its tags, named "SolriVex" and the property (e.g. "SolriVexAppServiceName");
    /// "SolriVexItem" marks an item associated with a SolriVex server. Numbers and dates are stored in the
    /// invariant culture (dates to the tick), so a missing number or date cannot be read, while a missing text
    /// property reads as empty. Setting a property does not save the item. They are found as custom properties (the
    /// flag passes to the client's application domain, where Type.Missing cannot).
    /// </summary>
    public abstract class PropertyAccessorWrapper : MarshalByRefObject
    {
        protected const string Prefix = "SolriVex";
        private const string Marker = "Item";
        private const string AppServiceNameProperty = "AppServiceName";

        /// <summary>The item's user properties; the item is only reached when a property is.</summary>
        protected abstract UserProperties Properties { get; }

        /// <summary>The item's own properties, without the two that every wrapper has.</summary>
        protected abstract string[] PropertyNames { get; }

        public bool IsSolriVexItem
        {
            get { return PropertyExists(Prefix + Marker); }
        }

        public string AppServiceName
        {
            get { return GetText(AppServiceNameProperty); }
            set { SetText(AppServiceNameProperty, value); }
        }

        /// <summary>Whether the item has the user property of that full name.</summary>
        public bool PropertyExists(string name)
        {
            return Properties.Find(name, true) != null;
        }

        /// <summary>
        /// Associates the item: adds the marker and each property the item lacks with its default value
        /// (see Defaults); properties already set keep their values.
        /// </summary>
        protected void AddMissingProperties()
        {
            SetDefault(Marker, "Y");
            SetDefault(AppServiceNameProperty, "");
            for (var i = 0; i < PropertyNames.Length; i++)
            {
                var value = Default(PropertyNames[i]);
                if (value != null)
                    SetDefault(PropertyNames[i], value);
            }
        }

        /// <summary>The stored default of a property, or null where it has none and stays unset.</summary>
        protected abstract string Default(string name);

        /// <summary>Removes every SolriVex property, which leaves the item not associated.</summary>
        public void ClearProperties()
        {
            Delete(Marker);
            Delete(AppServiceNameProperty);
            foreach (var name in PropertyNames)
                Delete(name);
        }

        protected string GetText(string name)
        {
            var property = Properties.Find(Prefix + name, true);
            return property == null ? "" : Convert.ToString(property.Value, CultureInfo.InvariantCulture) ?? "";
        }

        protected void SetText(string name, string value)
        {
            var property = Properties.Find(Prefix + name, true) ?? Properties.Add(Prefix + name, OlUserPropertyType.olText);
            property.Value = value;
        }

        protected int GetNumber(string name)
        {
            return int.Parse(GetText(name), CultureInfo.InvariantCulture);
        }

        protected void SetNumber(string name, int value)
        {
            SetText(name, value.ToString(CultureInfo.InvariantCulture));
        }

        protected bool GetFlag(string name)
        {
            return GetText(name) == bool.TrueString;
        }

        protected void SetFlag(string name, bool value)
        {
            SetText(name, value ? bool.TrueString : bool.FalseString);
        }

        protected DateTime GetDate(string name)
        {
            return DateTime.Parse(GetText(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        protected void SetDate(string name, DateTime value)
        {
            SetText(name, value.ToString("o", CultureInfo.InvariantCulture));
        }

        private void SetDefault(string name, string value)
        {
            if (!PropertyExists(Prefix + name))
                SetText(name, value);
        }

        private void Delete(string name)
        {
            var property = Properties.Find(Prefix + name, true);
            if (property != null)
                property.Delete();
        }
    }
}
