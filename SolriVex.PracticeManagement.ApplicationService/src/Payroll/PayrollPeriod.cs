/*
 * Writes the pay period of a payroll event as a tns:PayrollPeriod element holding start and end
 * dates and a final-event flag. PayrollPeriod2018 writes only those three values.
 * PayrollPeriod2020 names the flag RemunerationPayrollEventFinalI and nests its withholding object
 * inside the same element. The 2020 constructor gets that object from STPFactory, so a period
 * built through that constructor can be written without further setup. ReadXml throws, so only
 * writing is supported.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(PayrollPeriod2018))]
    [XmlInclude(typeof(PayrollPeriod2020))]
    public abstract class PayrollPeriod : IXmlSerializable
    {

        public DateTime StartD;

        public DateTime EndD;

        public bool PayrollEventFinalI;

        public RemunerationIncomeTaxPayAsYouGoWithholding RemunerationIncomeTaxPayAsYouGoWithholding;

        /// <summary>
        /// The state argument is not stored or used here.
        /// </summary>
        protected PayrollPeriod(STPFactory.STPServiceState state)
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

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public class PayrollPeriod2018 : PayrollPeriod
        {
            public PayrollPeriod2018() : base(STPFactory.STPServiceState.State2018)
            {
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "PayrollPeriod", "http://www.sbr.gov.au/ato/payevntemp");
                // Dates are written unconditionally, so an unset date appears as 0001-01-01
                // instead of being left out.
                writer.WriteElementString("tns", "StartD", "http://www.sbr.gov.au/ato/payevntemp", StartD.ToString("yyyy-MM-dd"));
                writer.WriteElementString("tns", "EndD", "http://www.sbr.gov.au/ato/payevntemp", EndD.ToString("yyyy-MM-dd"));
                // Written as lowercase true or false literals, whereas bool.ToString would give
                // True or False.
                writer.WriteElementString("tns", "PayrollEventFinalI", "http://www.sbr.gov.au/ato/payevntemp", PayrollEventFinalI ? "true" : "false");
                writer.WriteEndElement();
            }
        }

        public class PayrollPeriod2020 : PayrollPeriod
        {
            public PayrollPeriod2020() : base(STPFactory.STPServiceState.State2020)
            {
                this.RemunerationIncomeTaxPayAsYouGoWithholding = STPFactory.CreateRemunerationIncomeTaxPayAsYouGoWithholding(STPFactory.STPServiceState.State2020);
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "PayrollPeriod", "http://www.sbr.gov.au/ato/payevntemp");
                writer.WriteElementString("tns", "StartD", "http://www.sbr.gov.au/ato/payevntemp", StartD.ToString("yyyy-MM-dd"));
                writer.WriteElementString("tns", "EndD", "http://www.sbr.gov.au/ato/payevntemp", EndD.ToString("yyyy-MM-dd"));
                writer.WriteElementString("tns", "RemunerationPayrollEventFinalI", "http://www.sbr.gov.au/ato/payevntemp", PayrollEventFinalI ? "true" : "false");

                // Must run before WriteEndElement so the withholding content lands inside
                // PayrollPeriod; a null field here throws a NullReferenceException.
                RemunerationIncomeTaxPayAsYouGoWithholding.WriteXml(writer);

                writer.WriteEndElement();
            }
        }
    }
}
