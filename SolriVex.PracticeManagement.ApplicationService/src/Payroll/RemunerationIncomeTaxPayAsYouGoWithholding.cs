/*
 * Builds the remuneration and withholding part of a payee's payroll event. The abstract base holds
 * the single-object parts, the lists the version writers draw on, and a shared WriteCollection
 * helper that wraps a non-empty list in a collection element named after its item type. The 2018
 * constructor fills every single-object field through STPFactory, and its writer emits a complete
 * RemunerationIncomeTaxPayAsYouGoWithholding element. The 2020 constructor sets none of them, and
 * its writer emits only four lists with no enclosing element; PayrollPeriod2020 places that output
 * inside its own element. ReadXml throws, so this type is write-only.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(RemunerationIncomeTaxPayAsYouGoWithholding2018))]
    [XmlInclude(typeof(RemunerationIncomeTaxPayAsYouGoWithholding2020))]
    public abstract class RemunerationIncomeTaxPayAsYouGoWithholding : IXmlSerializable
    {

        public PayrollPeriod PayrollPeriod;

        public IndividualNonBusiness IndividualNonBusiness;

        /// <summary>
        /// Lists are created here, so they start empty instead of null; WriteCollection skips an
        /// empty list.
        /// </summary>
        public List<EmploymentTerminationPayment> EmploymentTerminationPaymentCollection = new List<EmploymentTerminationPayment>();

        public LumpSumPaymentA LumpSumPaymentA;

        public List<PaidLeave> PaidLeaveCollection = new List<PaidLeave>();

        public List<Allowance> AllowanceCollection = new List<Allowance>();

        public List<SalarySacrifice> SalarySacrificeCollection = new List<SalarySacrifice>();

        public List<DeductionItem> DeductionItem = new List<DeductionItem>();

        public List<Remuneration> RemunerationCollection = new List<Remuneration>();

        public SuperannuationContribution SuperannuationContribution;

        public List<SuperannuationContribution> SuperannuationContributionCollection = new List<SuperannuationContribution>();

        public List<IncomeFringeBenefitsReportable> IncomeFringeBenefitsReportableCollection = new List<IncomeFringeBenefitsReportable>();

        public FBTTaxable FBTTaxable;

        public FBTExempt FBTExempt;

        /// <summary>
        /// The state argument is not stored or used here.
        /// </summary>
        protected RemunerationIncomeTaxPayAsYouGoWithholding(STPFactory.STPServiceState state)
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

        /// <summary>
        /// Picks the wrapper element name from the runtime type of the first item only, then writes
        /// every item inside that wrapper. An empty list, or a first item of a type not tested
        /// below, writes nothing. The wrapper does not depend on whether the items produce output.
        /// For example, a PaidLeave list whose entries all have a blank TypeC still yields an empty
        /// PaidLeaveCollection element.
        /// </summary>
        private void WriteCollection(List<IXmlSerializable> collection, XmlWriter writer)
        {
            bool wrote = false;

            if (collection.Count > 0)
            {
                if (collection[0] is Allowance)
                {
                    writer.WriteStartElement("tns", "AllowanceCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is DeductionItem)
                {
                    // Deductions are written only if some item's A differs from both "" and
                    // "0.00"; once one does, every item is written, zero ones included. The test
                    // is an exact string comparison, so "0" or a null A counts as a deduction.
                    // Each item is cast to DeductionItem, so a list holding any other type throws
                    // InvalidCastException.
                    bool foundDeduction = false;
                    foreach (var deduction in collection)
                    {
                        var deductionItem = (DeductionItem)deduction;
                        if (deductionItem.A != "" && deductionItem.A != "0.00")
                        {
                            foundDeduction = true;
                        }
                    }
                    if (foundDeduction)
                    {
                        writer.WriteStartElement("tns", "DeductionCollection", "http://www.sbr.gov.au/ato/payevntemp");
                        wrote = true;
                    }
                }
                else if (collection[0] is EmploymentTerminationPayment)
                {
                    writer.WriteStartElement("tns", "EmploymentTerminationPaymentCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is PaidLeave)
                {
                    writer.WriteStartElement("tns", "PaidLeaveCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is SalarySacrifice)
                {
                    writer.WriteStartElement("tns", "SalarySacrificeCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is Remuneration)
                {
                    writer.WriteStartElement("tns", "RemunerationCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is SuperannuationContribution)
                {
                    writer.WriteStartElement("tns", "SuperannuationContributionCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }
                else if (collection[0] is IncomeFringeBenefitsReportable)
                {
                    writer.WriteStartElement("tns", "IncomeFringeBenefitsReportableCollection", "http://www.sbr.gov.au/ato/payevntemp");
                    wrote = true;
                }

                // wrote stays false for an unrecognised type and for a deduction list with no
                // non-zero amount, so no start element is left without its end element.
                if (wrote)
                {
                    foreach (var item in collection)
                    {
                        item.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public class RemunerationIncomeTaxPayAsYouGoWithholding2018 : RemunerationIncomeTaxPayAsYouGoWithholding
        {
            public RemunerationIncomeTaxPayAsYouGoWithholding2018() : base(STPFactory.STPServiceState.State2018)
            {
                // Filling these fields here lets the 2018 writer call them without null checks.
                this.PayrollPeriod = STPFactory.CreatePayrollPeriod(STPFactory.STPServiceState.State2018);
                this.IndividualNonBusiness = STPFactory.CreateIndividualNonBusiness(STPFactory.STPServiceState.State2018);
                this.LumpSumPaymentA = STPFactory.CreateLumpSumPaymentA(STPFactory.STPServiceState.State2018);
                this.SuperannuationContribution = STPFactory.CreateSuperannuationContribution(STPFactory.STPServiceState.State2018);
                this.FBTTaxable = STPFactory.CreateFBTTaxable(STPFactory.STPServiceState.State2018);
                this.FBTExempt = STPFactory.CreateFBTExempt(STPFactory.STPServiceState.State2018);
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("tns", "RemunerationIncomeTaxPayAsYouGoWithholding", "http://www.sbr.gov.au/ato/payevntemp");

                PayrollPeriod.WriteXml(writer);
                IndividualNonBusiness.WriteXml(writer);
                // ConvertAll copies each typed list into a new List<IXmlSerializable>, because a
                // List<T> cannot be passed where a List<IXmlSerializable> is expected. The order
                // of these calls sets the order of elements in the output.
                WriteCollection(EmploymentTerminationPaymentCollection.ConvertAll(x => (IXmlSerializable)x), writer);
                LumpSumPaymentA.WriteXml(writer);
                WriteCollection(AllowanceCollection.ConvertAll(x => (IXmlSerializable)x), writer);
                WriteCollection(DeductionItem.ConvertAll(x => (IXmlSerializable)x), writer);
                SuperannuationContribution.WriteXml(writer);

                // The IncomeFringeBenefitsReportable wrapper is written only if at least one of
                // the two amounts is non-blank; each part's own writer then decides what it emits.
                if (!string.IsNullOrWhiteSpace(FBTTaxable.FringeBenefitsReportableA) || !string.IsNullOrWhiteSpace(FBTExempt.FringeBenefitsReportableA))
                {
                    writer.WriteStartElement("tns", "IncomeFringeBenefitsReportable", "http://www.sbr.gov.au/ato/payevntemp");

                    FBTTaxable.WriteXml(writer);
                    FBTExempt.WriteXml(writer);

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        public class RemunerationIncomeTaxPayAsYouGoWithholding2020 : RemunerationIncomeTaxPayAsYouGoWithholding
        {
            /// <summary>
            /// Leaves the single-object fields null; the 2020 writer reads only the list fields.
            /// </summary>
            public RemunerationIncomeTaxPayAsYouGoWithholding2020() : base(STPFactory.STPServiceState.State2020)
            {
            }

            public override void WriteXml(XmlWriter writer)
            {
                // No start element is written here. The caller must already have one open, and
                // each list appears as a direct child of it.
                WriteCollection(RemunerationCollection.ConvertAll(x => (IXmlSerializable)x), writer);
                WriteCollection(DeductionItem.ConvertAll(x => (IXmlSerializable)x), writer);
                WriteCollection(SuperannuationContributionCollection.ConvertAll(x => (IXmlSerializable)x), writer);
                WriteCollection(IncomeFringeBenefitsReportableCollection.ConvertAll(x => (IXmlSerializable)x), writer);
            }
        }
    }
}
