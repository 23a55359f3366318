/*
 * Writes a payee's identifiers as a tns:Identifiers element: a tax file number or a business
 * number, followed by the payroll number. The 2018 version uses the base writer unchanged and
 * always writes the tax file number. The 2020 version chooses between the two numbers using
 * EmploymentBasisCode. ReadXml throws, so instances are only written, never read back.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(Identifiers2018))]
    [XmlInclude(typeof(Identifiers2020))]
    public abstract class Identifiers : IXmlSerializable
    {
        public string TaxFileNumberId;

        public string EmploymentPayrollNumberId;

        /// <summary>
        /// Internal, so only code in this assembly can set it; only Identifiers2020 writes it.
        /// </summary>
        internal string AustralianBusinessNumberId;

        public string EmploymentBasisCode;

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
            // Both children are written in this fixed order, with no check for null or empty
            // values.
            writer.WriteStartElement("tns", "Identifiers", "http://www.sbr.gov.au/ato/payevntemp");
            writer.WriteElementString("tns", "TaxFileNumberId", "http://www.sbr.gov.au/ato/payevntemp", TaxFileNumberId);
            writer.WriteElementString("tns", "EmploymentPayrollNumberId", "http://www.sbr.gov.au/ato/payevntemp", EmploymentPayrollNumberId);
            writer.WriteEndElement();
        }


        public class Identifiers2018 : Identifiers
        {
        }

        public class Identifiers2020 : Identifiers
        {
            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "Identifiers", "http://www.sbr.gov.au/ato/payevntemp");
                // A null EmploymentBasisCode reports the tax file number. Code "N" in any case
                // reports the business number in place of the tax file number, never both.
                if (string.Equals(EmploymentBasisCode, "N", StringComparison.OrdinalIgnoreCase))
                {
                    writer.WriteElementString("tns", "AustralianBusinessNumberId", "http://www.sbr.gov.au/ato/payevntemp", AustralianBusinessNumberId);
                }
                else
                {
                    writer.WriteElementString("tns", "TaxFileNumberId", "http://www.sbr.gov.au/ato/payevntemp", TaxFileNumberId);
                }
                // The payroll number is written in both branches, after whichever identifier was
                // chosen.
                writer.WriteElementString("tns", "EmploymentPayrollNumberId", "http://www.sbr.gov.au/ato/payevntemp", EmploymentPayrollNumberId);
                writer.WriteEndElement();
            }
        }
    }
}
