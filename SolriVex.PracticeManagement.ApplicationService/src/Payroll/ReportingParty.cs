using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// The payer (reporting party) of a pay event, in the payevnt namespace. The constructor
    /// creates every child object that WriteXml dereferences.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(ReportingParty2018))]
    [XmlInclude(typeof(ReportingParty2020))]
    public abstract class ReportingParty : IXmlSerializable
    {
        public string SoftwareInformationBusinessManagementSystemId;

        public string AustralianBusinessNumberId;

        public string OrganisationDetailsOrganisationBranchC;

        public PayerName OrganisationName;

        public ElectronicContact ElectronicContact;

        public PostalAddress PayerPostalAddress;

        public Payroll Payroll;

        public Declaration ReportingPartyDeclaration;

        protected ReportingParty(STPFactory.STPServiceState state)
        {
            this.OrganisationName = STPFactory.CreatePayerName(state);
            this.ElectronicContact = STPFactory.CreateElectronicContact(state);
            this.PayerPostalAddress = STPFactory.CreatePostalAddress(state);
            this.Payroll = STPFactory.CreatePayroll(state);
            this.ReportingPartyDeclaration = STPFactory.CreateDeclaration(state);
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
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteStartElement("tns", "Rp", ns);
            writer.WriteElementString("tns", "SoftwareInformationBusinessManagementSystemId", ns, SoftwareInformationBusinessManagementSystemId);
            writer.WriteElementString("tns", "AustralianBusinessNumberId", ns, AustralianBusinessNumberId);
            writer.WriteElementString("tns", "OrganisationDetailsOrganisationBranchC", ns, OrganisationDetailsOrganisationBranchC);
            OrganisationName.WriteXml(writer);
            ElectronicContact.WriteXml(writer);
            PayerPostalAddress.WriteXml(writer);
            Payroll.WriteXml(writer);
            ReportingPartyDeclaration.WriteXml(writer);
            writer.WriteEndElement();
        }

        public class ReportingParty2018 : ReportingParty
        {
            public ReportingParty2018() : base(STPFactory.STPServiceState.State2018)
            {
            }
        }

        public class ReportingParty2020 : ReportingParty
        {
            public ReportingParty2020() : base(STPFactory.STPServiceState.State2020)
            {
            }
        }
    }

    /// <summary>
    /// The intermediary lodging on the payer's behalf; only its declaration is reported.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(Intermediary2018))]
    [XmlInclude(typeof(Intermediary2020))]
    public abstract class Intermediary : IXmlSerializable
    {
        public Declaration Declaration;

        protected Intermediary(STPFactory.STPServiceState state)
        {
            this.Declaration = STPFactory.CreateDeclaration(state);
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
            writer.WriteStartElement("tns", "Int", "http://www.sbr.gov.au/ato/payevnt");
            Declaration.WriteXml(writer);
            writer.WriteEndElement();
        }

        public class Intermediary2018 : Intermediary
        {
            public Intermediary2018() : base(STPFactory.STPServiceState.State2018)
            {
            }
        }

        public class Intermediary2020 : Intermediary
        {
            public Intermediary2020() : base(STPFactory.STPServiceState.State2020)
            {
            }
        }
    }

    /// <summary>
    /// The payer's organisation name and contact person.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(PayerName2018))]
    [XmlInclude(typeof(PayerName2020))]
    public abstract class PayerName : IXmlSerializable
    {
        public string DetailsOrganisationalNameT;

        public string PersonUnstructuredNameFullNameT;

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
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteStartElement("tns", "OrganisationName", ns);
            writer.WriteElementString("tns", "DetailsOrganisationalNameT", ns, DetailsOrganisationalNameT);
            writer.WriteElementString("tns", "PersonUnstructuredNameFullNameT", ns, PersonUnstructuredNameFullNameT);
            writer.WriteEndElement();
        }

        public class PayerName2018 : PayerName
        {
        }

        public class PayerName2020 : PayerName
        {
        }
    }

    /// <summary>
    /// The payer's e-mail and telephone, both always written.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(ElectronicContact2018))]
    [XmlInclude(typeof(ElectronicContact2020))]
    public abstract class ElectronicContact : IXmlSerializable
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
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteStartElement("tns", "ElectronicContact", ns);
            writer.WriteElementString("tns", "ElectronicMailAddressT", ns, ElectronicMailAddressT);
            writer.WriteElementString("tns", "TelephoneMinimalN", ns, TelephoneMinimalN);
            writer.WriteEndElement();
        }

        public class ElectronicContact2018 : ElectronicContact
        {
        }

        public class ElectronicContact2020 : ElectronicContact
        {
        }
    }

    /// <summary>
    /// The payer's postal address. The 2020 layout reports only postcode and country.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(PostalAddress2018))]
    [XmlInclude(typeof(PostalAddress2020))]
    public abstract class PostalAddress : IXmlSerializable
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
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteStartElement("tns", "AddressDetailsPostal", ns);
            writer.WriteElementString("tns", "Line1T", ns, Line1T);
            if (!string.IsNullOrWhiteSpace(Line2T))
                writer.WriteElementString("tns", "Line2T", ns, Line2T);
            writer.WriteElementString("tns", "LocalityNameT", ns, LocalityNameT);
            writer.WriteElementString("tns", "StateOrTerritoryC", ns, StateOrTerritoryC);
            writer.WriteElementString("tns", "PostcodeT", ns, PostcodeT);
            if (!string.IsNullOrWhiteSpace(CountryC))
                writer.WriteElementString("tns", "CountryC", ns, CountryC);
            writer.WriteEndElement();
        }

        public class PostalAddress2018 : PostalAddress
        {
        }

        public class PostalAddress2020 : PostalAddress
        {
            public override void WriteXml(XmlWriter writer)
            {
                const string ns = "http://www.sbr.gov.au/ato/payevnt";
                writer.WriteStartElement("tns", "AddressDetailsPostal", ns);
                writer.WriteElementString("tns", "PostcodeT", ns, PostcodeT);
                if (!string.IsNullOrWhiteSpace(CountryC))
                    writer.WriteElementString("tns", "CountryC", ns, CountryC);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// The pay run itself: payment date, employee count, message identity and the payer totals.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(Payroll2018))]
    [XmlInclude(typeof(Payroll2020))]
    public abstract class Payroll : IXmlSerializable
    {
        public string PaymentRecordTransactionD;

        public int InteractionRecordCt;

        public string MessageTimestampGenerationDt;

        public string InteractionTransactionId;

        public string AmendmentI;

        public PayrollIncomeTaxAndRemuneration PayerPeriodTotals;

        protected Payroll(STPFactory.STPServiceState state)
        {
            this.PayerPeriodTotals = STPFactory.CreatePayrollIncomeTaxAndRemuneration(state);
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
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteStartElement("tns", "Payroll", ns);
            writer.WriteElementString("tns", "PaymentRecordTransactionD", ns, PaymentRecordTransactionD);
            writer.WriteElementString("tns", "InteractionRecordCt", ns, InteractionRecordCt.ToString());
            writer.WriteElementString("tns", "MessageTimestampGenerationDt", ns, MessageTimestampGenerationDt);
            writer.WriteElementString("tns", "InteractionTransactionId", ns, InteractionTransactionId);
            writer.WriteElementString("tns", "AmendmentI", ns, AmendmentI);
            PayerPeriodTotals.WriteXml(writer);
            writer.WriteEndElement();
        }

        public class Payroll2018 : Payroll
        {
            public Payroll2018() : base(STPFactory.STPServiceState.State2018)
            {
            }
        }

        public class Payroll2020 : Payroll
        {
            public Payroll2020() : base(STPFactory.STPServiceState.State2020)
            {
            }
        }
    }

    /// <summary>
    /// The payer's period totals. An update event carries no totals, so nothing is written for it.
    /// The child support totals exist only in the 2020 layout; the setters are no-ops otherwise.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(PayrollIncomeTaxAndRemuneration2018))]
    [XmlInclude(typeof(PayrollIncomeTaxAndRemuneration2020))]
    public abstract class PayrollIncomeTaxAndRemuneration : IXmlSerializable
    {
        public bool IsUpdateEvent;

        public decimal PayAsYouGoWithholdingTaxWithheldA;

        public decimal TotalGrossPaymentsWithholdingA;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        public virtual void SetTotalChildSupportGarnisheeA(decimal value)
        {
        }

        public virtual void SetTotalChildSupportWithholdingA(decimal value)
        {
        }

        protected virtual void WriteTotals(System.Xml.XmlWriter writer)
        {
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteElementString("tns", "PayAsYouGoWithholdingTaxWithheldA", ns, PayAsYouGoWithholdingTaxWithheldA.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("tns", "TotalGrossPaymentsWithholdingA", ns, TotalGrossPaymentsWithholdingA.ToString(CultureInfo.InvariantCulture));
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            if (IsUpdateEvent)
                return;

            writer.WriteStartElement("tns", "IncomeTaxAndRemuneration", "http://www.sbr.gov.au/ato/payevnt");
            WriteTotals(writer);
            writer.WriteEndElement();
        }

        public class PayrollIncomeTaxAndRemuneration2018 : PayrollIncomeTaxAndRemuneration
        {
        }

        public class PayrollIncomeTaxAndRemuneration2020 : PayrollIncomeTaxAndRemuneration
        {
            public decimal TotalChildSupportGarnisheeA;

            public decimal TotalChildSupportWithholdingA;

            public override void SetTotalChildSupportGarnisheeA(decimal value)
            {
                TotalChildSupportGarnisheeA = value;
            }

            public override void SetTotalChildSupportWithholdingA(decimal value)
            {
                TotalChildSupportWithholdingA = value;
            }

            /// <summary>
            /// Child support totals are reported only when there is some.
            /// </summary>
            protected override void WriteTotals(XmlWriter writer)
            {
                const string ns = "http://www.sbr.gov.au/ato/payevnt";
                base.WriteTotals(writer);
                if (TotalChildSupportGarnisheeA != 0)
                    writer.WriteElementString("tns", "ChildSupportGarnisheeA", ns, TotalChildSupportGarnisheeA.ToString(CultureInfo.InvariantCulture));
                if (TotalChildSupportWithholdingA != 0)
                    writer.WriteElementString("tns", "ChildSupportWithholdingA", ns, TotalChildSupportWithholdingA.ToString(CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// A signed declaration. The intermediary's has no signatory, so the element is left out when
    /// none is set.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(Declaration2018))]
    [XmlInclude(typeof(Declaration2020))]
    public abstract class Declaration : IXmlSerializable
    {
        public string SignatoryIdentifierT;

        public DateTime SignatureD;

        public bool StatementAcceptedI;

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
            const string ns = "http://www.sbr.gov.au/ato/payevnt";
            writer.WriteStartElement("tns", "Declaration", ns);
            if (!string.IsNullOrWhiteSpace(SignatoryIdentifierT))
                writer.WriteElementString("tns", "SignatoryIdentifierT", ns, SignatoryIdentifierT);
            writer.WriteElementString("tns", "SignatureD", ns, SignatureD.ToString("yyyy-MM-dd"));
            writer.WriteElementString("tns", "StatementAcceptedI", ns, StatementAcceptedI ? "true" : "false");
            writer.WriteEndElement();
        }

        public class Declaration2018 : Declaration
        {
        }

        public class Declaration2020 : Declaration
        {
        }
    }
}
