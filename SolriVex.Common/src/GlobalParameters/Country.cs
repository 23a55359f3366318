/*
 * Looks up a country and its UI settings by three-letter code from a fixed table of two supported
 * countries. Country selects the matching CountryAttributes, which pairs a .NET RegionInfo for the
 * display name with flags such as whether GST amounts may be edited.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SolriVex.Common.GlobalParameters
{
    public class Country
    {
        /// <summary>
        /// The table is rebuilt for each Country instance. A supported country needs a new entry
        /// here.
        /// </summary>
        private readonly List<CountryAttributes> _countries = new List<CountryAttributes>
        {
            new CountryAttributes(new RegionInfo("en-AU"), "AUS", new CountryAttributes.UiAttributes(isGstAmountEditable: true)),
            new CountryAttributes(new RegionInfo("en-NZ"), "NZL", new CountryAttributes.UiAttributes(isGstAmountEditable: false)),
        };

        public CountryAttributes Attributes { get; private set; }

        public bool IsAustralia => Attributes.Code == "AUS";
        public bool IsNewZealand => Attributes.Code == "NZL";

        /// <summary>
        /// The match is exact and case-sensitive. An unlisted code makes First throw
        /// InvalidOperationException.
        /// </summary>
        public Country(string threeSymbolCode)
        {
            Attributes = _countries.First(c => c.Code == threeSymbolCode);
        }
    }

    public class CountryAttributes
    {
        public RegionInfo Region { get; private set; }
        public string Name => Region.EnglishName;
        public string Code { get; private set; }
        public UiAttributes Ui { get; private set; }

        public CountryAttributes(RegionInfo region, string code, UiAttributes ui)
        {
            Region = region;
            Code = code;
            Ui = ui;
        }

        public class UiAttributes
        {
            public bool IsGstAmountEditable { get; private set; }
            public UiAttributes(bool isGstAmountEditable)
            {
                IsGstAmountEditable = isGstAmountEditable;
            }
        }
    }
}
