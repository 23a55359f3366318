/*
 * Writes a payee's family and given names as a tns:PersonNameDetails element. Both version
 * subclasses inherit the base writer unchanged, so they produce the same output. ReadXml throws,
 * so the type is write-only.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(PersonNameDetails2018))]
    [XmlInclude(typeof(PersonNameDetails2020))]
    public abstract class PersonNameDetails : IXmlSerializable
    {
        public string FamilyNameT;

        public string GivenNameT;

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
            writer.WriteStartElement("tns", "PersonNameDetails", "http://www.sbr.gov.au/ato/payevntemp");
            // The family name is written before the given name, with no check for null or empty
            // values.
            writer.WriteElementString("tns", "FamilyNameT", "http://www.sbr.gov.au/ato/payevntemp", FamilyNameT);
            writer.WriteElementString("tns", "GivenNameT", "http://www.sbr.gov.au/ato/payevntemp", GivenNameT);
            writer.WriteEndElement();
        }


        public class PersonNameDetails2018 : PersonNameDetails
        {

        }

        public class PersonNameDetails2020 : PersonNameDetails
        {

        }
    }
}
