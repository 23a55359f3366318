/*
 * Turns one income stream into a tns:Remuneration element for a payroll event. WriteXml writes the
 * type code, tax withheld and gross amount, then the collections and the optional overtime and
 * bonus amounts in a fixed order. Each collection is cast to a list of IXmlSerializable and handed
 * to WriteCollection, which picks the wrapper element from the type of the first item and lets
 * every item write itself. The nested 2018 and 2020 classes add nothing but a constructor, so both
 * write the same XML, and reading XML is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// One income-stream entry in the 2020 layout. Child element order follows the sequence in
    /// WriteXml.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(Remuneration2018))]
    [XmlInclude(typeof(Remuneration2020))]
    public abstract class Remuneration : IXmlSerializable
    {
        public string IncomeStreamTypeC;

        /// <summary>
        /// These lists start out empty rather than null because WriteXml calls ConvertAll on each
        /// of them, so a caller who sets one to null makes WriteXml throw.
        /// </summary>
        public List<PaidLeave> PaidLeaveCollection = new List<PaidLeave>();

        public List<Allowance> AllowanceCollection = new List<Allowance>();

        public List<SalarySacrifice> SalarySacrificeCollection = new List<SalarySacrifice>();

        public List<LumpSumPaymentA> LumpSumPaymentCollection = new List<LumpSumPaymentA>();

        public List<EmploymentTerminationPayment> EmploymentTerminationPaymentCollection = new List<EmploymentTerminationPayment>();

        public string AddressDetailsCountry;

        /// <summary>
        /// Both amounts are always written, so zero prints as 0 (or 0.00 if the value carries
        /// scale), never omitted.
        /// </summary>
        public decimal IncomeTaxPayAsYouGoWithholdingTaxWithheldA;

        public decimal GrossA;

        /// <summary>
        /// Nullable so that zero can still be reported explicitly; only null omits the element.
        /// </summary>
        public decimal? OvertimePaymentA;

        public decimal? GrossBonusesAndCommissionsA;

        /// <summary>
        /// The state argument is accepted but never stored or read, so the concrete subclass alone
        /// decides nothing about the output.
        /// </summary>
        protected Remuneration(STPFactory.STPServiceState state)
        {
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Same first-item dispatch as the parent's writer, but this list recognises only the child
        /// types of Remuneration and wraps lump sums as LumpSumCollection.
        /// </summary>
        private void WriteCollection(List<IXmlSerializable> collection, XmlWriter writer)
        {
            bool wrote = false;

            // An empty list writes nothing at all, not even an empty wrapper element.
            if (collection.Count > 0)
            {
                // Only the first item is tested, so in a mixed list every item is written under
                // the wrapper chosen for the first one.
                if (collection[0] is Allowance)
                {
                    writer.WriteStartElement("tns", "AllowanceCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is EmploymentTerminationPayment)
                {
                    writer.WriteStartElement("tns", "EmploymentTerminationPaymentCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is PaidLeave)
                {
                    writer.WriteStartElement("tns", "PaidLeaveCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is SalarySacrifice)
                {
                    writer.WriteStartElement("tns", "SalarySacrificeCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is LumpSumPaymentA)
                {
                    writer.WriteStartElement("tns", "LumpSumCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }

                // If the first item matches none of the five types, the whole list is skipped and
                // none of its items are written.
                if (wrote)
                {
                    // Each item decides its own output. For example, a PaidLeave or
                    // SalarySacrifice entry whose TypeC is blank writes nothing, so the wrapper
                    // can be left empty.
                    foreach (var item in collection)
                    {
                        item.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("tns", "Remuneration", "http://www.sbr.gov.au/ato/payevntemp");
            // Written even when null, giving an empty element.
            writer.WriteElementString("tns", "IncomeStreamTypeC", "http://www.sbr.gov.au/ato/payevntemp", IncomeStreamTypeC);
            writer.WriteElementString("tns", "IncomeTaxPayAsYouGoWithholdingTaxWithheldA", "http://www.sbr.gov.au/ato/payevntemp", Decimal.Round(IncomeTaxPayAsYouGoWithholdingTaxWithheldA, 2).ToString(CultureInfo.InvariantCulture));
            // Decimal.Round rounds midpoints to even and never pads with zeros. For example,
            // 2500.125 becomes 2500.12, while 2500.1 stays 2500.1.
            writer.WriteElementString("tns", "GrossA", "http://www.sbr.gov.au/ato/payevntemp", Decimal.Round(GrossA, 2).ToString(CultureInfo.InvariantCulture));

            // The order of these calls is the order of the child elements: paid leave and
            // allowances come first, then overtime and bonuses, then salary sacrifice, lump sums
            // and termination payments.
            WriteCollection(PaidLeaveCollection.ConvertAll(x => (IXmlSerializable)x), writer);

            WriteCollection(AllowanceCollection.ConvertAll(x => (IXmlSerializable)x), writer);

            if (OvertimePaymentA.HasValue)
                writer.WriteElementString("tns", "OvertimePaymentA", "http://www.sbr.gov.au/ato/payevntemp", Decimal.Round(OvertimePaymentA.Value, 2).ToString(CultureInfo.InvariantCulture));

            // As with overtime, only null omits this element, and a zero value is still written.
            if (GrossBonusesAndCommissionsA.HasValue)
                writer.WriteElementString("tns", "GrossBonusesAndCommissionsA", "http://www.sbr.gov.au/ato/payevntemp", Decimal.Round(GrossBonusesAndCommissionsA.Value, 2).ToString(CultureInfo.InvariantCulture));

            WriteCollection(SalarySacrificeCollection.ConvertAll(x => (IXmlSerializable)x), writer);

            WriteCollection(LumpSumPaymentCollection.ConvertAll(x => (IXmlSerializable)x), writer);

            WriteCollection(EmploymentTerminationPaymentCollection.ConvertAll(x => (IXmlSerializable)x), writer);

            writer.WriteEndElement();
        }

        public class Remuneration2018 : Remuneration
        {
            public Remuneration2018() : base(STPFactory.STPServiceState.State2018)
            {
            }
        }

        public class Remuneration2020 : Remuneration
        {
            /// <summary>
            /// Passes State2018 even though this is the 2020 class. The base constructor ignores
            /// the state, so output is unaffected.
            /// </summary>
            public Remuneration2020() : base(STPFactory.STPServiceState.State2018)
            {
            }
        }
    }
}
