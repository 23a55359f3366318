using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// One employee. The 2018 layout nests the pay period inside the withholding block, the 2020
    /// layout the withholding block inside the pay period; both fields point at the same objects
    /// either way.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(Payee2018))]
    [XmlInclude(typeof(Payee2020))]
    public abstract class Payee : IXmlSerializable
    {
        public Identifiers Identifiers;

        public PersonNameDetails PersonNameDetails;

        public PersonDemographicDetails PersonDemographicDetails;

        public AddressDetails AddressDetails;

        public ElectronicContactEmp ElectronicContact;

        public EmployerConditions EmployerConditions;

        public PayrollPeriod PayrollPeriod;

        public RemunerationIncomeTaxPayAsYouGoWithholding RemunerationIncomeTaxPayAsYouGoWithholding;

        protected Payee(STPFactory.STPServiceState state)
        {
            this.Identifiers = STPFactory.CreateIdentifiers(state);
            this.PersonNameDetails = STPFactory.CreatePersonNameDetails(state);
            this.PersonDemographicDetails = STPFactory.CreatePersonDemographicDetails(state);
            this.AddressDetails = STPFactory.CreateAddressDetails(state);
            this.ElectronicContact = STPFactory.CreateElectronicContactEmp(state);
            this.EmployerConditions = STPFactory.CreateEmployerConditions(state);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        protected void WriteDetails(System.Xml.XmlWriter writer)
        {
            Identifiers.WriteXml(writer);
            PersonNameDetails.WriteXml(writer);
            PersonDemographicDetails.WriteXml(writer);
            AddressDetails.WriteXml(writer);
            ElectronicContact.WriteXml(writer);
            EmployerConditions.WriteXml(writer);
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public class Payee2018 : Payee
        {
            public Payee2018() : base(STPFactory.STPServiceState.State2018)
            {
                this.RemunerationIncomeTaxPayAsYouGoWithholding = STPFactory.CreateRemunerationIncomeTaxPayAsYouGoWithholding(STPFactory.STPServiceState.State2018);
                this.PayrollPeriod = this.RemunerationIncomeTaxPayAsYouGoWithholding.PayrollPeriod;
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "Payee", "http://www.sbr.gov.au/ato/payevntemp");
                WriteDetails(writer);
                RemunerationIncomeTaxPayAsYouGoWithholding.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        public class Payee2020 : Payee
        {
            public Payee2020() : base(STPFactory.STPServiceState.State2020)
            {
                this.PayrollPeriod = STPFactory.CreatePayrollPeriod(STPFactory.STPServiceState.State2020);
                this.RemunerationIncomeTaxPayAsYouGoWithholding = this.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding;
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "Payee", "http://www.sbr.gov.au/ato/payevntemp");
                WriteDetails(writer);
                PayrollPeriod.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// The employee's home address. Empty optional lines are left out.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(AddressDetails2018))]
    [XmlInclude(typeof(AddressDetails2020))]
    public abstract class AddressDetails : IXmlSerializable
    {
        public string Line1T;

        public string Line2T;

        public string LocalityNameT;

        public string StateOrTerritoryC;

        public string PostcodeT;

        public string CountryC;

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
            const string ns = "http://www.sbr.gov.au/ato/payevntemp";
            writer.WriteStartElement("tns", "AddressDetails", ns);
            writer.WriteElementString("tns", "Line1T", ns, Line1T);
            if (!string.IsNullOrWhiteSpace(Line2T))
                writer.WriteElementString("tns", "Line2T", ns, Line2T);
            writer.WriteElementString("tns", "LocalityNameT", ns, LocalityNameT);
            if (!string.IsNullOrWhiteSpace(StateOrTerritoryC))
                writer.WriteElementString("tns", "StateOrTerritoryC", ns, StateOrTerritoryC);
            if (!string.IsNullOrWhiteSpace(PostcodeT))
                writer.WriteElementString("tns", "PostcodeT", ns, PostcodeT);
            if (!string.IsNullOrWhiteSpace(CountryC))
                writer.WriteElementString("tns", "CountryC", ns, CountryC);
            writer.WriteEndElement();
        }

        public class AddressDetails2018 : AddressDetails
        {
        }

        public class AddressDetails2020 : AddressDetails
        {
        }
    }

    /// <summary>
    /// The employee's e-mail and telephone; the element is written only when one of them is set.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(ElectronicContactEmp2018))]
    [XmlInclude(typeof(ElectronicContactEmp2020))]
    public abstract class ElectronicContactEmp : IXmlSerializable
    {
        public string ElectronicMailAddressT;

        public string TelephoneMinimalN;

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
            const string ns = "http://www.sbr.gov.au/ato/payevntemp";
            if (string.IsNullOrWhiteSpace(ElectronicMailAddressT) && string.IsNullOrWhiteSpace(TelephoneMinimalN))
                return;

            writer.WriteStartElement("tns", "ElectronicContact", ns);
            if (!string.IsNullOrWhiteSpace(ElectronicMailAddressT))
                writer.WriteElementString("tns", "ElectronicMailAddressT", ns, ElectronicMailAddressT);
            if (!string.IsNullOrWhiteSpace(TelephoneMinimalN))
                writer.WriteElementString("tns", "TelephoneMinimalN", ns, TelephoneMinimalN);
            writer.WriteEndElement();
        }

        public class ElectronicContactEmp2018 : ElectronicContactEmp
        {
        }

        public class ElectronicContactEmp2020 : ElectronicContactEmp
        {
        }
    }
}
