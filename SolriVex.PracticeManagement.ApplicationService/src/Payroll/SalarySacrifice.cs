/*
 * Writes one salary-sacrifice entry as a tns:SalarySacrifice element holding a type code and a
 * payment amount. Both version subclasses inherit the base writer unchanged, so their output is
 * identical. ReadXml throws, so the type is write-only.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(SalarySacrifice2018))]
    [XmlInclude(typeof(SalarySacrifice2020))]
    public abstract class SalarySacrifice : IXmlSerializable
    {
        public string TypeC;

        public decimal PaymentA;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            // A null, empty or whitespace TypeC suppresses the whole element, so PaymentA alone
            // never causes output. A zero amount with a valid code is still written.
            if (!string.IsNullOrWhiteSpace(TypeC))
            {
                writer.WriteStartElement("tns", "SalarySacrifice", "http://www.sbr.gov.au/ato/payevntemp");
                writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);
                // Rounds to two places using banker's rounding, so 3.005 becomes 3.00. The output
                // is formatted with the invariant culture's decimal separator.
                writer.WriteElementString("tns", "PaymentA", "http://www.sbr.gov.au/ato/payevntemp", Decimal.Round(PaymentA, 2).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        public class SalarySacrifice2018 : SalarySacrifice
        {
            
        }

        public class SalarySacrifice2020 : SalarySacrifice
        {

        }
    }
}
