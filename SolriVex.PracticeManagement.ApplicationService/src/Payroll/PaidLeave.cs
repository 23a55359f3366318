/*
 * Writes one paid-leave entry as a tns:PaidLeave element holding a type code and a payment amount.
 * Both version subclasses inherit the base writer unchanged, so they produce identical output.
 * ReadXml throws, so the type is write-only.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(PaidLeave2018))]
    [XmlInclude(typeof(PaidLeave2020))]
    public abstract class PaidLeave : IXmlSerializable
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
            // A null, empty or whitespace TypeC writes nothing at all, not even the element. A
            // zero PaymentA with a valid code is still written.
            if (!string.IsNullOrWhiteSpace(TypeC))
            {
                writer.WriteStartElement("tns", "PaidLeave", "http://www.sbr.gov.au/ato/payevntemp");
                writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);
                // Rounds to two places, midpoint to even, so 10.125 becomes 10.12. ToString uses
                // the invariant culture's decimal separator.
                writer.WriteElementString("tns", "PaymentA", "http://www.sbr.gov.au/ato/payevntemp", Decimal.Round(PaymentA, 2).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        public class PaidLeave2018 : PaidLeave
        {
            
        }

        public class PaidLeave2020 : PaidLeave
        {
            
        }
    }
}
