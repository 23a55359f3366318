using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// One lodgement: the payer's pay event followed by one employee record per payee. The
    /// serializer writes it inside an element named after the runtime type, which the generator
    /// strips.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(STPDocument2018))]
    [XmlInclude(typeof(STPDocument2020))]
    public abstract class STPDocument : IXmlSerializable
    {
        public PayEvent PayEvent;

        public List<PayEventEmp> PayEventEmp = new List<PayEventEmp>();

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// A document built from an empty data set has no pay event and writes nothing.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            if (PayEvent != null)
                PayEvent.WriteXml(writer);

            foreach (var payEventEmp in PayEventEmp)
                payEventEmp.WriteXml(writer);
        }

        public class STPDocument2018 : STPDocument
        {
        }

        public class STPDocument2020 : STPDocument
        {
        }
    }

    /// <summary>
    /// The payer's part of the lodgement, in the payevnt namespace.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(PayEvent2018))]
    [XmlInclude(typeof(PayEvent2020))]
    public abstract class PayEvent : IXmlSerializable
    {
        public ReportingParty Rp;

        public Intermediary Int;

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
            writer.WriteStartElement("tns", "PAYEVNT", "http://www.sbr.gov.au/ato/payevnt");
            Rp.WriteXml(writer);
            if (Int != null)
                Int.WriteXml(writer);
            writer.WriteEndElement();
        }

        public class PayEvent2018 : PayEvent
        {
        }

        public class PayEvent2020 : PayEvent
        {
        }
    }

    /// <summary>
    /// One employee record of the lodgement, in the payevntemp namespace.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(PayEventEmp2018))]
    [XmlInclude(typeof(PayEventEmp2020))]
    public abstract class PayEventEmp : IXmlSerializable
    {
        public Payee Payee;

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
            writer.WriteStartElement("tns", "PAYEVNTEMP", "http://www.sbr.gov.au/ato/payevntemp");
            Payee.WriteXml(writer);
            writer.WriteEndElement();
        }

        public class PayEventEmp2018 : PayEventEmp
        {
        }

        public class PayEventEmp2020 : PayEventEmp
        {
        }
    }
}
