/*
 * Writes a payee's date of birth as separate day, month and year strings. Both versions always
 * emit their outer element and add the three parts only when all three are non-empty. The 2018
 * version uses PersonDemographicDetails with BirthDm, BirthM and BirthY children, while the 2020
 * version uses PersonDemographicDetailsBirth with Dm, M and Y. The strings are written exactly as
 * given, with no parsing or padding, and ReadXml throws, so the types are write-only.
 */
using SolriVex.Common.ExtensionMethods;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(PersonDemographicDetails2018))]
    [XmlInclude(typeof(PersonDemographicDetails2020))]
    public abstract class PersonDemographicDetails : IXmlSerializable
    {
        public string BirthDm;

        public string BirthM;

        public string BirthY;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Writes nothing; output comes only from the two nested version classes.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public class PersonDemographicDetails2018 : PersonDemographicDetails
        {
            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "PersonDemographicDetails", "http://www.sbr.gov.au/ato/payevntemp");

                // The three parts are written all or nothing. With BirthDm "15", BirthM empty and
                // BirthY "1990", none are written and the element closes empty.
                if (BirthDm.IsNotNullOrEmpty() && BirthM.IsNotNullOrEmpty() && BirthY.IsNotNullOrEmpty())
                {
                    writer.WriteElementString("tns", "BirthDm", "http://www.sbr.gov.au/ato/payevntemp", BirthDm);
                    writer.WriteElementString("tns", "BirthM", "http://www.sbr.gov.au/ato/payevntemp", BirthM);
                    writer.WriteElementString("tns", "BirthY", "http://www.sbr.gov.au/ato/payevntemp", BirthY);
                }
                writer.WriteEndElement();
            }
        }

        public class PersonDemographicDetails2020 : PersonDemographicDetails
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // Follows the same rule as the 2018 writer, with different element names.
                writer.WriteStartElement("tns", "PersonDemographicDetailsBirth", "http://www.sbr.gov.au/ato/payevntemp");
                if (BirthDm.IsNotNullOrEmpty() && BirthM.IsNotNullOrEmpty() && BirthY.IsNotNullOrEmpty())
                {
                    writer.WriteElementString("tns", "Dm", "http://www.sbr.gov.au/ato/payevntemp", BirthDm);
                    writer.WriteElementString("tns", "M", "http://www.sbr.gov.au/ato/payevntemp", BirthM);
                    writer.WriteElementString("tns", "Y", "http://www.sbr.gov.au/ato/payevntemp", BirthY);
                }
                writer.WriteEndElement();
            }
        }
    }
}
