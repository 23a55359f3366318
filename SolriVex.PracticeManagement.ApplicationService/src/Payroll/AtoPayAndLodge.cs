/*
 * Turns payroll amounts into namespace-qualified XML fragments for a pay event report, using one
 * abstract base class per report section. Each base class holds the section's public fields and
 * nested 2018 and 2020 subclasses. The XmlInclude attributes register those subclasses with
 * XmlSerializer, and the subclass chosen decides which element names its WriteXml override emits.
 * Most overrides write nothing when a key code or amount field is blank or equals "0.00", so empty
 * sections are left out. STPCredentials is a separate plain holder for connection and timing
 * settings.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    #region Pay and Lodge wrapper classes

    /// <summary>
    /// XmlInclude lists both nested year subclasses so that XmlSerializer accepts them where this
    /// abstract type is declared; a new year variant needs its own XmlInclude here.
    /// </summary>
    [Serializable, XmlInclude(typeof(IndividualNonBusiness. IndividualNonBusiness2018))]
    [XmlInclude(typeof(IndividualNonBusiness.IndividualNonBusiness2020))]
    public abstract class IndividualNonBusiness : IXmlSerializable
    {
        /// <summary>
        /// Written exactly as stored, with no rounding or reformatting, unlike the decimal fields
        /// in the other sections.
        /// </summary>
        public string GrossA;

        public string TaxWithheldA;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Neither year subclass overrides anything, so both write the same element names through
        /// the base WriteXml below.
        /// </summary>
        public class IndividualNonBusiness2018 : IndividualNonBusiness
        {
        }

        public class IndividualNonBusiness2020 : IndividualNonBusiness
        {
        }

        /// <summary>
        /// Writes the section without checking its fields, so it is emitted even when GrossA and
        /// TaxWithheldA are blank.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("tns", "IndividualNonBusiness", "http://www.sbr.gov.au/ato/payevntemp");
            writer.WriteElementString("tns", "GrossA", "http://www.sbr.gov.au/ato/payevntemp", GrossA);
            writer.WriteElementString("tns", "TaxWithheldA", "http://www.sbr.gov.au/ato/payevntemp", TaxWithheldA);
            writer.WriteEndElement(); // IndividualNonBusiness
        }
  
    }

    /// <summary>
    /// Only the nested subclasses produce output; the base WriteXml is empty, so the year subclass
    /// that is created decides the element names.
    /// </summary>
    [Serializable, XmlInclude(typeof(EmploymentTerminationPayment.EmploymentTerminationPayment2018))]
    [XmlInclude(typeof(EmploymentTerminationPayment.EmploymentTerminationPayment2020))]
    public abstract class EmploymentTerminationPayment : IXmlSerializable
    {
        public class EmploymentTerminationPayment2018 : EmploymentTerminationPayment
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // A blank or whitespace TypeC suppresses the whole section, including its amounts
                // and date.
                if (!string.IsNullOrWhiteSpace(TypeC))
                {
                    writer.WriteStartElement("tns", "EmploymentTerminationPayment", "http://www.sbr.gov.au/ato/payevntemp");
                    writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);	
                    // The custom format gives a zero-padded ISO-style date, for example 7 March
                    // 2020 becomes "2020-03-07"; the time of day is dropped.
                    writer.WriteElementString("tns", "PaymentRecordPaymentEffectiveD", "http://www.sbr.gov.au/ato/payevntemp", PaymentRecordPaymentEffectiveD.ToString("yyyy-MM-dd"));
                    // decimal.Round(x, 2) uses banker's rounding and does not pad, so 12.345 gives
                    // "12.34", 12.355 gives "12.36", and 5 gives "5". The invariant culture
                    // gives a dot as decimal separator.
                    writer.WriteElementString("tns", "SuperannuationTaxFreeComponentA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(SuperannuationTaxFreeComponentA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("tns", "SuperannuationEmploymentTerminationTaxableComponentTotalA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(SuperannuationEmploymentTerminationTaxableComponentTotalA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("tns", "TaxWithheldA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(TaxWithheldA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement(); // EmploymentTerminationPayment
                }
            }
        }

        public class EmploymentTerminationPayment2020 : EmploymentTerminationPayment
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                if (!string.IsNullOrWhiteSpace(TypeC))
                {
                    writer.WriteStartElement("tns", "EmploymentTerminationPayment", "http://www.sbr.gov.au/ato/payevntemp");
                    // Carries the same TypeC value as the 2018 version, under the longer element
                    // name the 2020 layout uses.
                    writer.WriteElementString("tns", "IncomeTaxPayAsYouGoWithholdingTypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);	
                    // The 2020 layout renames the payment date element to IncomeD and keeps the
                    // same yyyy-MM-dd text.
                    writer.WriteElementString("tns", "IncomeD", "http://www.sbr.gov.au/ato/payevntemp", PaymentRecordPaymentEffectiveD.ToString("yyyy-MM-dd"));
                    // The three amounts are rounded and formatted just as in the 2018 version;
                    // only the element names differ.
                    writer.WriteElementString("tns", "IncomeTaxFreeA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(SuperannuationTaxFreeComponentA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("tns", "IncomeTaxableA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(SuperannuationEmploymentTerminationTaxableComponentTotalA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("tns", "IncomePayAsYouGoWithholdingA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(TaxWithheldA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement(); // EmploymentTerminationPayment
                }
            }
        }

        public string TypeC;

        /// <summary>
        /// A DateTime struct, so an unset value is DateTime.MinValue and would be written as
        /// "0001-01-01" whenever TypeC is set.
        /// </summary>
        public DateTime PaymentRecordPaymentEffectiveD;

        public decimal SuperannuationTaxFreeComponentA;
	
        public decimal SuperannuationEmploymentTerminationTaxableComponentTotalA;
	
        public decimal TaxWithheldA;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// No-op default, so an instance whose runtime type does not override it writes nothing.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
    }

    [Serializable, XmlInclude(typeof(Allowance.Allowance2018))]
    [XmlInclude(typeof(Allowance.Allowance2020))]
    public abstract class Allowance : IXmlSerializable
    {
        public class Allowance2018 : Allowance
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // Both year variants skip the whole Allowance element when TypeC is blank.
                if (!string.IsNullOrWhiteSpace(TypeC))
                {
                    writer.WriteStartElement("tns", "Allowance", "http://www.sbr.gov.au/ato/payevntemp");
                    writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);	
                    // The description is optional and is written only when it holds non-whitespace
                    // text; it sits between TypeC and the amount.
                    if (!string.IsNullOrWhiteSpace(OtherAllowanceTypeDe))
                    {
                        writer.WriteElementString("tns", "OtherAllowanceTypeDe", "http://www.sbr.gov.au/ato/payevntemp", OtherAllowanceTypeDe);
                    }
                    writer.WriteElementString("tns", "IndividualNonBusinessEmploymentAllowancesA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(IndividualNonBusinessEmploymentAllowancesA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement(); // Allowance
                }
            }
        }

        public class Allowance2020 : Allowance
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                if (!string.IsNullOrWhiteSpace(TypeC))
                {
                    writer.WriteStartElement("tns", "Allowance", "http://www.sbr.gov.au/ato/payevntemp");
                    writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);	
                    if (!string.IsNullOrWhiteSpace(OtherAllowanceTypeDe))
                    {
                        writer.WriteElementString("tns", "OtherAllowanceTypeDe", "http://www.sbr.gov.au/ato/payevntemp", OtherAllowanceTypeDe);
                    }
                    // The 2020 layout differs from 2018 only in this amount element's name.
                    writer.WriteElementString("tns", "EmploymentAllowancesA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(IndividualNonBusinessEmploymentAllowancesA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement(); // Allowance
                }
            }
        }

        public string TypeC;
        public string OtherAllowanceTypeDe; //description
        /// <summary>
        /// Rounded to two places on output with the same invariant-culture formatting as the other
        /// decimal amounts.
        /// </summary>
        public decimal IndividualNonBusinessEmploymentAllowancesA;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
    }

    [Serializable, XmlInclude(typeof(SuperannuationContribution.SuperannuationContribution2018))]
    [XmlInclude(typeof(SuperannuationContribution.SuperannuationContribution2020))]
    public abstract class SuperannuationContribution : IXmlSerializable
    {
        public class SuperannuationContribution2018 : SuperannuationContribution
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // In 2018 the section is keyed on the guarantee amount string, while the 2020
                // variant is keyed on EntitlementTypeC.
                if (!string.IsNullOrWhiteSpace(EmployerContributionsSuperannuationGuaranteeA))
                {
                    writer.WriteStartElement("tns", "SuperannuationContribution", "http://www.sbr.gov.au/ato/payevntemp");
                    // The 2018 amounts are strings written verbatim, so the caller has to supply
                    // them already formatted.
                    writer.WriteElementString("tns", "EmployerContributionsSuperannuationGuaranteeA", "http://www.sbr.gov.au/ato/payevntemp", EmployerContributionsSuperannuationGuaranteeA);
                    writer.WriteElementString("tns", "EmployerReportableA", "http://www.sbr.gov.au/ato/payevntemp", EmployerReportableA);
                    writer.WriteEndElement(); // SuperannuationContribution
                }
            }
        }

        public class SuperannuationContribution2020 : SuperannuationContribution
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // A blank EntitlementTypeC skips the section even when
                // EmployerContributionsYearToDateA is non-zero.
                if (!string.IsNullOrWhiteSpace(EntitlementTypeC))
                {
                    writer.WriteStartElement("tns", "SuperannuationContribution", "http://www.sbr.gov.au/ato/payevntemp");
                    writer.WriteElementString("tns", "EntitlementTypeC", "http://www.sbr.gov.au/ato/payevntemp", EntitlementTypeC);
                    // The year-to-date amount is a decimal here, rounded to two places, unlike the
                    // string amounts of the 2018 variant.
                    writer.WriteElementString("tns", "EmployerContributionsYearToDateA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(EmployerContributionsYearToDateA, 2).ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement(); // SuperannuationContribution
                }
            }
        }

        public string EmployerContributionsSuperannuationGuaranteeA;
        public string OrdinaryTimeEarningsA;
        public string EmployerReportableA;
        public string EntitlementTypeC;
        public decimal EmployerContributionsYearToDateA;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
    }

    /// <summary>
    /// Both variants report lump sums: 2018 uses the string fields below, 2020 uses TypeC,
    /// FinancialY and PaymentsA.
    /// </summary>
    [Serializable, XmlInclude(typeof(LumpSumPaymentA.LumpSumPaymentA2018))]
    [XmlInclude(typeof(LumpSumPaymentA.LumpSumPaymentA2020))]
    public abstract class LumpSumPaymentA : IXmlSerializable
    {
        public class LumpSumPaymentA2018 : LumpSumPaymentA
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // The zero checks compare text exactly, so "0", "0.0" or null all count as
                // different from "0.00" and open the element; only the exact string "0.00" in B, D
                // and E, together with a blank AT, skips it.
                if (!string.IsNullOrWhiteSpace(UnusedAnnualOrLongServiceLeavePaymentLumpSumAT) || UnusedAnnualOrLongServiceLeavePaymentLumpSumBA != "0.00"
                    || UnusedAnnualOrLongServiceLeavePaymentLumpSumDA != "0.00" || UnusedAnnualOrLongServiceLeavePaymentLumpSumEA != "0.00")
                {
                    writer.WriteStartElement("tns", "UnusedAnnualOrLongServiceLeavePayment", "http://www.sbr.gov.au/ato/payevntemp");
                    // The nested LumpSumPaymentA group, holding the category code and its amount,
                    // is written only when a category is present.
                    if (!string.IsNullOrWhiteSpace(UnusedAnnualOrLongServiceLeavePaymentLumpSumAT))
                    {
                        writer.WriteStartElement("tns", "LumpSumPaymentA", "http://www.sbr.gov.au/ato/payevntemp");
                        writer.WriteElementString("tns", "LumpSumAC", "http://www.sbr.gov.au/ato/payevntemp", UnusedAnnualOrLongServiceLeavePaymentLumpSumAT);
                        writer.WriteElementString("tns", "LumpSumAA", "http://www.sbr.gov.au/ato/payevntemp", UnusedAnnualOrLongServiceLeavePaymentLumpSumAA);
                        writer.WriteEndElement();
                    }
                    // B, D and E are always written once the outer element is open, including any
                    // that hold "0.00".
                    writer.WriteElementString("tns", "LumpSumBA", "http://www.sbr.gov.au/ato/payevntemp", UnusedAnnualOrLongServiceLeavePaymentLumpSumBA);
                    writer.WriteElementString("tns", "LumpSumDA", "http://www.sbr.gov.au/ato/payevntemp", UnusedAnnualOrLongServiceLeavePaymentLumpSumDA);
                    writer.WriteElementString("tns", "LumpSumEA", "http://www.sbr.gov.au/ato/payevntemp", UnusedAnnualOrLongServiceLeavePaymentLumpSumEA);
                    writer.WriteEndElement();
                }
            }
        }

        public class LumpSumPaymentA2020 : LumpSumPaymentA
        {
            /// <summary>
            /// Unlike the other variants, there is no guard here, so every call writes a LumpSum
            /// element, even with a blank TypeC.
            /// </summary>
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                writer.WriteStartElement("tns", "LumpSum", "http://www.sbr.gov.au/ato/payevntemp");
                writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);
                // FinancialY is optional; zero or a negative value leaves the element out.
                if (FinancialY > 0)
                {
                    writer.WriteElementString("tns", "FinancialY", "http://www.sbr.gov.au/ato/payevntemp", FinancialY.ToString());
                }
                // For example, a PaymentsA of 1500.456 is written as "1500.46".
                writer.WriteElementString("tns", "PaymentsA", "http://www.sbr.gov.au/ato/payevntemp", decimal.Round(PaymentsA, 2).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement(); // LumpSum
            }
        }

        public string UnusedAnnualOrLongServiceLeavePaymentLumpSumAT; // Unused annual or long service leave payment lump sum (category)
        public string UnusedAnnualOrLongServiceLeavePaymentLumpSumAA; // Unused annual or long service leave payment lump sum (amount)
        public string UnusedAnnualOrLongServiceLeavePaymentLumpSumBA; // Unused annual or long service leave payment lump sum B
        public string UnusedAnnualOrLongServiceLeavePaymentLumpSumDA; // Unused annual or long service leave payment lump sum D
        public string UnusedAnnualOrLongServiceLeavePaymentLumpSumEA; // Unused annual or long service leave payment lump sum E
        public string TypeC;
        public int FinancialY;
        public decimal PaymentsA;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
    }

    /// <summary>
    /// Both year subclasses inherit the base WriteXml, so the 2018 and 2020 output is the same.
    /// </summary>
    [Serializable, XmlInclude(typeof(FBTTaxable.FBTTaxable2018))]
    [XmlInclude(typeof(FBTTaxable.FBTTaxable2020))]
    public abstract class FBTTaxable : IXmlSerializable
    {
        public class FBTTaxable2018 : FBTTaxable
        {
        }

        public class FBTTaxable2020 : FBTTaxable
        {

        }

        /// <summary>
        /// Writes one bare element with no wrapper of its own, so the caller supplies the enclosing
        /// element.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            // decimal.Parse uses the current culture and throws FormatException for non-numeric
            // text; "0.00" or negative values are skipped, and the && stops null or blank text
            // from reaching the parse.
            if (!string.IsNullOrWhiteSpace(FringeBenefitsReportableA) && decimal.Parse(FringeBenefitsReportableA) > decimal.Zero)
            {
                // The original string is written, not the parsed number, so "150.5" stays "150.5"
                // without padding or rounding.
                writer.WriteElementString("tns", "TaxableIncomeFringeBenefitsReportableA", "http://www.sbr.gov.au/ato/payevntemp", FringeBenefitsReportableA);
            }
        }
        public string FringeBenefitsReportableA;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Mirrors FBTTaxable and differs only in the element name it writes.
    /// </summary>
    [Serializable, XmlInclude(typeof(FBTExempt.FBTExempt2018))]
    [XmlInclude(typeof(FBTExempt.FBTExempt2020))]
    public abstract class FBTExempt : IXmlSerializable
    {
        public class FBTExempt2018 : FBTExempt
        {
        }

        public class FBTExempt2020 : FBTExempt
        {

        }

        /// <summary>
        /// Same rule as FBTTaxable: written only when the text parses to a value above zero,
        /// otherwise nothing is emitted.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            if (!string.IsNullOrWhiteSpace(FringeBenefitsReportableA) && decimal.Parse(FringeBenefitsReportableA) > decimal.Zero)
            {
                writer.WriteElementString("tns", "ExemptIncomeFringeBenefitsReportableA", "http://www.sbr.gov.au/ato/payevntemp", FringeBenefitsReportableA);
            }
        }
        public string FringeBenefitsReportableA;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// TypeC and A are strings passed through unchanged; the year subclass only chooses the element
    /// names.
    /// </summary>
    [Serializable, XmlInclude(typeof(DeductionItem.DeductionItem2018))]
    [XmlInclude(typeof(DeductionItem.DeductionItem2020))]
    public abstract class DeductionItem : IXmlSerializable
    {
        public class DeductionItem2018 : DeductionItem
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // A Deduction is written only when TypeC has text and A is not exactly "0.00"; an
                // A of "0" or null still passes.
                if (!string.IsNullOrWhiteSpace(TypeC) && A != "0.00")
                {
                    writer.WriteStartElement("tns", "Deduction", "http://www.sbr.gov.au/ato/payevntemp");
                    writer.WriteElementString("tns", "TypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);
                    writer.WriteElementString("tns", "A", "http://www.sbr.gov.au/ato/payevntemp", A);
                    writer.WriteEndElement(); // Deduction
                }
            }
        }

        public class DeductionItem2020 : DeductionItem
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // Same rule as 2018, with the children renamed RemunerationTypeC and
                // RemunerationA.
                if (!string.IsNullOrWhiteSpace(TypeC) && A != "0.00")
                {
                    writer.WriteStartElement("tns", "Deduction", "http://www.sbr.gov.au/ato/payevntemp");
                    writer.WriteElementString("tns", "RemunerationTypeC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);
                    writer.WriteElementString("tns", "RemunerationA", "http://www.sbr.gov.au/ato/payevntemp", A);
                    writer.WriteEndElement(); // Deduction
                }
            }
        }

        public string TypeC;
        public string A;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
    }

    /// <summary>
    /// Output comes only from the 2020 subclass.
    /// </summary>
    [Serializable, XmlInclude(typeof(IncomeFringeBenefitsReportable.IncomeFringeBenefitsReportable2018))]
    [XmlInclude(typeof(IncomeFringeBenefitsReportable.IncomeFringeBenefitsReportable2020))]
    public abstract class IncomeFringeBenefitsReportable : IXmlSerializable
    {
        /// <summary>
        /// No override, so this variant falls back to the empty base WriteXml and writes nothing.
        /// </summary>
        public class IncomeFringeBenefitsReportable2018 : IncomeFringeBenefitsReportable
        {
        }

        public class IncomeFringeBenefitsReportable2020 : IncomeFringeBenefitsReportable
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                // Uses the same exact-text "0.00" check as DeductionItem, so a null A is still
                // written when TypeC is set.
                if (!string.IsNullOrWhiteSpace(TypeC) && A != "0.00")
                {
                    writer.WriteStartElement("tns", "IncomeFringeBenefitsReportable", "http://www.sbr.gov.au/ato/payevntemp");
                    // TypeC is written under the exemption code element name, and A goes out
                    // verbatim below it.
                    writer.WriteElementString("tns", "FringeBenefitsReportableExemptionC", "http://www.sbr.gov.au/ato/payevntemp", TypeC);
                    writer.WriteElementString("tns", "A", "http://www.sbr.gov.au/ato/payevntemp", A);
                    writer.WriteEndElement(); // IncomeFringeBenefitsReportable
                }
            }
        }

        public string TypeC;
        public string A;
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
    }

    /// <summary>
    /// Plain settings object with string properties only; the shown code does not parse or validate
    /// any of them.
    /// </summary>
    [Serializable]
    public class STPCredentials
    {
        public string APIAddress { get; set; }
        public string ProjectKeyE { get; set; }
        public string DataStoreKeyE { get; set; }
        public string UserIdE { get; set; }
        public string PasswordE { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign it, and XmlSerializer,
        /// which handles only publicly settable properties, leaves it and SendingDelayedHours out.
        /// </summary>
        public string ATOResponseOverdueHours { get; internal set; }
        public string SendingDelayedHours { get; internal set; }

        /// <summary>
        /// Public parameterless constructor, which XmlSerializer needs to create the object.
        /// </summary>
        public STPCredentials() { }
    }

    #endregion
}
