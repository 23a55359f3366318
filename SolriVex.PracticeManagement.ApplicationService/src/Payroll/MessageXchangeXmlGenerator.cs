#pragma warning disable 618
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// Public entry point for pay-event XML. It holds a single state object for its whole lifetime,
    /// so one instance always produces the format version it was built for.
    /// </summary>
    public class MessageXchangeXmlGenerator
    {
        /// <summary>
        /// Chosen once by the constructor and never replaced. Every call to GeneratePayEventXml
        /// goes through it.
        /// </summary>
        private readonly MessageXchangeXmlGeneratorState _state;
        /// <summary>
        /// Passes the version value to Create, which throws ArgumentException for any value other
        /// than the two supported states, so a bad value fails here and not at generation time.
        /// </summary>
        internal MessageXchangeXmlGenerator(STPFactory.STPServiceState state)
        {
            _state = MessageXchangeXmlGeneratorState.Create(state);
        }

        /// <summary>
        /// Passes the dataset straight to the state. That call removes lump-sum-D-only rows from
        /// pds under the 2018 state, so the caller's dataset can have fewer PayEventEmp rows
        /// afterwards.
        /// </summary>
        public string GeneratePayEventXml(PayrollDataSet pds)
        {
            return _state.GeneratePayEventXml(pds);
        }

        /// <summary>
        /// StringWriter reports UTF-16 as its Encoding by default, and XmlWriter copies that value
        /// into the XML declaration. Overriding the property lets the declaration name whatever
        /// encoding is passed in.
        /// </summary>
        public sealed class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding encoding;

            public StringWriterWithEncoding(Encoding encoding)
            {
                this.encoding = encoding;
            }

            /// <summary>
            /// Only changes the encoding that is reported. The text is still held as a .NET string,
            /// and no bytes are produced here.
            /// </summary>
            public override Encoding Encoding
            {
                get { return encoding; }
            }
        }

        /// <summary>
        /// Template for generation: GeneratePayEventXml fixes the order discard, populate,
        /// serialize, and subclasses override single steps. All document objects come from _tx, so
        /// the versions differ in which transaction is used and in how each step is overridden.
        /// </summary>
        internal abstract class MessageXchangeXmlGeneratorState
        {
            /// <summary>
            /// Created once per state from the version value and used as the factory for every node
            /// of the document. Nodes from one version's transaction are never mixed with the
            /// other's.
            /// </summary>
            protected readonly STPTransaction _tx;

            /// <summary>
            /// Maps each supported version value to its concrete state. Adding a version needs a
            /// new case here, otherwise the default branch throws.
            /// </summary>
            internal static MessageXchangeXmlGeneratorState Create(STPFactory.STPServiceState state)
            {
                switch (state)
                {
                    case STPFactory.STPServiceState.State2018:
                        return new MessageXchangeXmlGeneratorState2018();
                    case STPFactory.STPServiceState.State2020:
                        return new MessageXchangeXmlGeneratorState2020();
                    // Any other enum value, including one cast from an unknown integer, ends up
                    // here.
                    default:
                        throw new ArgumentException("Invalid MessageXchangeXmlGenerator context state supplied.");
                }
            }

            /// <summary>
            /// Protected because only the concrete subclasses may choose the version. Each subclass
            /// passes its own fixed value, so the transaction version always matches the subclass.
            /// </summary>
            protected MessageXchangeXmlGeneratorState(STPFactory.STPServiceState state)
            {
                _tx = STPFactory.CreateSTPTransaction(state);
            }

            /// <summary>
            /// Builds the 2018-shaped document. Payer-level data is read from the first PayEvent
            /// row and the first AuditNo row. Then each PayEventEmp row becomes one payee entry,
            /// and its allowance and termination payment children are matched by payroll number.
            /// </summary>
            protected virtual STPDocument PopulateSTPEvent(PayrollDataSet ds)
            {
                var stpDocument = _tx.CreateSTPDocument();
                // With no PayEvent rows, the result is an empty document with no pay event and no
                // payees, and it is still serialized by the caller. The AuditNo table is not
                // touched on this path.
                if (ds.PayEvent.Count == 0)
                {
                    return stpDocument;
                }

                var payEvent = _tx.CreatePayEvent();
                stpDocument.PayEvent = payEvent;

                var rp = _tx.CreateReportingParty();
                // Only row 0 is read. Any further PayEvent rows are ignored.
                rp.SoftwareInformationBusinessManagementSystemId = ds.PayEvent[0].SoftwareInformationBusinessManagementSystemId;
                rp.AustralianBusinessNumberId = ds.PayEvent[0].AustralianBusinessNumberId;
				rp.OrganisationDetailsOrganisationBranchC = ds.PayEvent[0].OrganisationDetailsOrganisationBranchC;
                rp.OrganisationName.DetailsOrganisationalNameT = ds.PayEvent[0].DetailsOrganisationalNameT;
                rp.OrganisationName.PersonUnstructuredNameFullNameT = ds.PayEvent[0].PersonUnstructuredNameFullNameT;
                rp.ElectronicContact.ElectronicMailAddressT = ds.PayEvent[0].ElectronicMailAddressT;
                rp.ElectronicContact.TelephoneMinimalN = ds.PayEvent[0].TelephoneMinimalN;
                rp.PayerPostalAddress.Line1T = ds.PayEvent[0].Line1T;
                rp.PayerPostalAddress.Line2T = ds.PayEvent[0].Line2T;
                rp.PayerPostalAddress.LocalityNameT = ds.PayEvent[0].LocalityNameT;
                rp.PayerPostalAddress.StateOrTerritoryC = ds.PayEvent[0].StateOrTerritoryC;
                rp.PayerPostalAddress.PostcodeT = ds.PayEvent[0].PostcodeT;
                rp.PayerPostalAddress.CountryC = ds.PayEvent[0].CountryC;

                // Moves a lone second address line up. For example, Line1T "" and Line2T "PO Box
                // 5" become Line1T "PO Box 5" and Line2T "". When both lines are blank, or Line1T
                // has text, nothing changes.
                if (string.IsNullOrWhiteSpace(rp.PayerPostalAddress.Line1T))
                {
                    if (!string.IsNullOrWhiteSpace(rp.PayerPostalAddress.Line2T))
                    {
                        rp.PayerPostalAddress.Line1T = rp.PayerPostalAddress.Line2T;
                        rp.PayerPostalAddress.Line2T = string.Empty;
                    }
                }

                rp.Payroll.PaymentRecordTransactionD = ds.PayEvent[0].PaymentRecordTransactionD;
                // Counts the rows left after DiscardPayeeHavingOnlyLumpSumD, which has already
                // run. With 10 rows and 2 removed, the count is 8.
                rp.Payroll.InteractionRecordCt = ds.PayEventEmp.Rows.Count;
                rp.Payroll.MessageTimestampGenerationDt = ds.PayEvent[0].MessageTimestampGenerationDt;
                rp.Payroll.InteractionTransactionId = ds.PayEvent[0].InteractionTransactionId;
                rp.Payroll.AmendmentI = ds.PayEvent[0].AmendmentI;
                // Needs at least one AuditNo row, otherwise the index throws. Only the value 1
                // sets the update flag, so 0, 2 or any other value gives false.
                rp.Payroll.PayerPeriodTotals.IsUpdateEvent = ds.AuditNo[0].UpdateEventIndicator == 1;
                // Decimal.Round with two places uses banker's rounding by default. For example,
                // 10.125 becomes 10.12 and 10.135 becomes 10.14.
                rp.Payroll.PayerPeriodTotals.PayAsYouGoWithholdingTaxWithheldA = Decimal.Round(ds.PayEvent[0].PayAsYouGoWithholdingTaxWithheldA, 2);
                rp.Payroll.PayerPeriodTotals.TotalGrossPaymentsWithholdingA = Decimal.Round(ds.PayEvent[0].TotalGrossPaymentsWithholdingA, 2);

                rp.ReportingPartyDeclaration.SignatoryIdentifierT = ds.AuditNo[0].SignatoryId;
                // The signature date is the local clock time at generation, not a value from the
                // dataset, so running the same data twice gives different XML.
                rp.ReportingPartyDeclaration.SignatureD = DateTime.Now;
                // The declaration is always marked accepted, whatever the data says.
                rp.ReportingPartyDeclaration.StatementAcceptedI = true;

                payEvent.Rp = rp;

                var intermediary = _tx.CreateIntermediary();
                intermediary.Declaration.SignatureD = ds.PayEvent[0].IntSignatureD;
                // Converts through a string, so the stored value must print as an integer: "1"
                // gives true, "0" gives false, and text such as "Y" throws FormatException.
                intermediary.Declaration.StatementAcceptedI = int.Parse(ds.PayEvent[0].IntStatementAcceptedI.ToString()) == 1;

                payEvent.Int = intermediary;

                // Each row is handled on its own. Two rows that share a payroll number produce two
                // payee entries, and each of them collects the same allowances and termination
                // payments.
                foreach (DataRow row in ds.PayEventEmp.Rows)
                {
                    // Rows of the typed table are PayEventEmpRow instances, so d is used without a
                    // null check. Typed properties on d throw StrongTypingException when their
                    // column holds DBNull.
                    var d = row as PayrollDataSet.PayEventEmpRow;
                    var d1 = _tx.CreatePayEventEmp();
                    stpDocument.PayEventEmp.Add(d1);
                    var payee = _tx.CreatePayee();
                    d1.Payee = payee;
                    // Indexing by column name and calling ToString turns DBNull into an empty
                    // string, so null text columns come through as "" and do not throw.
                    payee.Identifiers.TaxFileNumberId = row["TaxFileNumberId"].ToString();
                    payee.Identifiers.EmploymentPayrollNumberId = row["EmploymentPayrollNumberId"].ToString();
                    payee.PersonNameDetails.FamilyNameT = row["FamilyNameT"].ToString();
                    payee.PersonNameDetails.GivenNameT = row["GivenNameT"].ToString();
                    payee.PersonDemographicDetails.BirthDm = row["BirthDm"].ToString();
                    payee.PersonDemographicDetails.BirthM = row["BirthM"].ToString();
                    payee.PersonDemographicDetails.BirthY = row["BirthY"].ToString();
                    payee.AddressDetails.Line1T = row["Line1T"].ToString();
                    payee.AddressDetails.Line2T = row["Line2T"].ToString();
                    payee.AddressDetails.LocalityNameT = row["LocalityNameT"].ToString();
                    payee.AddressDetails.StateOrTerritoryC = row["StateOrTerritoryC"].ToString();
                    payee.AddressDetails.PostcodeT = row["PostcodeT"].ToString();
                    payee.AddressDetails.CountryC = row["CountryC"].ToString();

                    // Same line shift as for the payer address, applied to each payee.
                    if (string.IsNullOrWhiteSpace(payee.AddressDetails.Line1T))
                    {
                        if (!string.IsNullOrWhiteSpace(payee.AddressDetails.Line2T))
                        {
                            payee.AddressDetails.Line1T = payee.AddressDetails.Line2T;
                            payee.AddressDetails.Line2T = string.Empty;
                        }
                    }

                    payee.ElectronicContact.ElectronicMailAddressT = row["ElectronicMailAddressT"].ToString();
                    payee.ElectronicContact.TelephoneMinimalN = row["TelephoneMinimalN"].ToString();
                    // Exact, case-sensitive match: only "Y" marks the final event, so "y", "Yes"
                    // or an empty value give false.
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.PayrollPeriod.PayrollEventFinalI = d.PayrollEventFinalI == "Y";
                    // F2 always writes two decimal places, for example 1234.5 becomes "1234.50".
                    // The invariant culture keeps the decimal separator a dot.
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.IndividualNonBusiness.GrossA = d.GrossA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.IndividualNonBusiness.TaxWithheldA = d.TaxWithheldA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.SuperannuationContribution.EmployerContributionsSuperannuationGuaranteeA = d.EmployerContributionsSuperannuationGuaranteeA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.SuperannuationContribution.OrdinaryTimeEarningsA = d.OrdinaryTimeEarningsA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.SuperannuationContribution.EmployerReportableA = d.EmployerReportableA.ToString("F2", CultureInfo.InvariantCulture);
                    // The type code is copied as it is, while the amounts around it are formatted
                    // with F2.
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.LumpSumPaymentA.UnusedAnnualOrLongServiceLeavePaymentLumpSumAT = d.UnusedAnnualOrLongServiceLeavePaymentLumpSumAT;
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.LumpSumPaymentA.UnusedAnnualOrLongServiceLeavePaymentLumpSumAA = d.UnusedAnnualOrLongServiceLeavePaymentLumpSumAA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.LumpSumPaymentA.UnusedAnnualOrLongServiceLeavePaymentLumpSumBA = d.UnusedAnnualOrLongServiceLeavePaymentLumpSumBA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.LumpSumPaymentA.UnusedAnnualOrLongServiceLeavePaymentLumpSumDA = d.UnusedAnnualOrLongServiceLeavePaymentLumpSumDA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.LumpSumPaymentA.UnusedAnnualOrLongServiceLeavePaymentLumpSumEA = d.UnusedAnnualOrLongServiceLeavePaymentLumpSumEA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.FBTTaxable.FringeBenefitsReportableA = d.FBTTaxableA.ToString("F2", CultureInfo.InvariantCulture);
                    payee.RemunerationIncomeTaxPayAsYouGoWithholding.FBTExempt.FringeBenefitsReportableA = d.FBTExemptA.ToString("F2", CultureInfo.InvariantCulture);

                    // Checking the raw column first matters because the typed d.StartD accessor
                    // would throw for DBNull. An empty string from ToString means the value is
                    // missing and the property keeps its default. The same pattern is used for the
                    // three dates below.
                    if (!string.IsNullOrEmpty(row["StartD"].ToString()))
                    {
                        payee.RemunerationIncomeTaxPayAsYouGoWithholding.PayrollPeriod.StartD = d.StartD;
                    }

                    if (!string.IsNullOrEmpty(row["EndD"].ToString()))
                    {
                        payee.RemunerationIncomeTaxPayAsYouGoWithholding.PayrollPeriod.EndD = d.EndD;
                    }

                    if (!string.IsNullOrEmpty(row["EmploymentStartD"].ToString()))
                    {
                        payee.EmployerConditions.EmploymentStartD = d.EmploymentStartD;
                    }

                    if (!string.IsNullOrEmpty(row["EmploymentEndD"].ToString()))
                    {
                        payee.EmployerConditions.EmploymentEndD = d.EmploymentEndD;
                    }

                    // Any non-zero amount adds an item, negatives included, so -5 is written as
                    // "-5.00". Zero adds nothing.
                    if (d.WorkplaceGivingA != 0)
                    {
                        var devItem1 = _tx.CreateDeductionItem();
                        // The 2018 format carries descriptive type text here. The 2020 override
                        // writes single-letter codes for the same deductions.
                        devItem1.TypeC = "Workplace Giving";
                        devItem1.A = d.WorkplaceGivingA.ToString("F2", CultureInfo.InvariantCulture);
                        payee.RemunerationIncomeTaxPayAsYouGoWithholding.DeductionItem.Add(devItem1);
                    }

                    if (d.WorkplaceFeesA != 0)
                    {
                        var devItem2 = _tx.CreateDeductionItem();
                        devItem2.TypeC = "Fees";
                        devItem2.A = d.WorkplaceFeesA.ToString("F2", CultureInfo.InvariantCulture);
                        payee.RemunerationIncomeTaxPayAsYouGoWithholding.DeductionItem.Add(devItem2);
                    }

                    #region Allowances
                    var dsAllowances = ds.Allowances;
                    // Rows are matched with an exact, case-sensitive string comparison between
                    // EmpNo and the payroll number that was read from the row. A payee with an
                    // empty payroll number collects every allowance whose EmpNo is also empty.
                    foreach (var employeeAllowance in dsAllowances.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId))
                    {
                        var allowance = _tx.CreateAllowance();
                        allowance.TypeC = employeeAllowance.TypeC;
                        allowance.IndividualNonBusinessEmploymentAllowancesA = employeeAllowance.IndividualNonBusinessEmploymentAllowancesA;
                        if (string.IsNullOrWhiteSpace(employeeAllowance.OtherAllowanceTypeDe))
                        {
                            allowance.OtherAllowanceTypeDe = string.Empty;
                        }
                        else
                        {
                            // Descriptions longer than 40 characters are cut to their first 40. A
                            // 55-character text keeps characters 0 to 39, and text of exactly 40
                            // characters is kept whole.
                            if (employeeAllowance.OtherAllowanceTypeDe.Length > 40)
                            {
                                allowance.OtherAllowanceTypeDe = employeeAllowance.OtherAllowanceTypeDe.Substring(0, 40);
                            }
                            else
                            {
                                allowance.OtherAllowanceTypeDe = employeeAllowance.OtherAllowanceTypeDe;
                            }
                        }

                        payee.RemunerationIncomeTaxPayAsYouGoWithholding.AllowanceCollection.Add(allowance);
                    }
                    #endregion

                    #region ETP
                    var dsETP = ds.ETP;
                    // Termination payments are linked by payroll number in the same way as
                    // allowances. Their amounts are copied without F2 formatting.
                    foreach (var etPdetail in dsETP.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId))
                    {
                        var endPayment = _tx.CreateEmploymentTerminationPayment();
                        endPayment.TypeC = etPdetail.TypeC;
                        endPayment.PaymentRecordPaymentEffectiveD = etPdetail.PaymentRecordPaymentEffectiveD;
                        endPayment.SuperannuationTaxFreeComponentA = etPdetail.SuperannuationTaxFreeComponentA;
                        endPayment.SuperannuationEmploymentTerminationTaxableComponentTotalA = etPdetail.SuperannuationEmploymentTerminationTaxableComponentTotalA;
                        endPayment.TaxWithheldA = etPdetail.TaxWithheldA;
                        payee.RemunerationIncomeTaxPayAsYouGoWithholding.EmploymentTerminationPaymentCollection.Add(endPayment);
                    }
                    #endregion
                }

                return stpDocument;
            }

            /// <summary>
            /// Removes payees whose only non-zero figure is a positive lump sum D amount, with no
            /// allowances and no termination payments. The removal changes the passed-in dataset
            /// itself, not a copy.
            /// </summary>
            protected virtual void DiscardPayeeHavingOnlyLumpSumD(PayrollDataSet ds)
            {
                var toBeDiscarded = new List<PayrollDataSet.PayEventEmpRow>();
                foreach (DataRow row in ds.PayEventEmp.Rows)
                {
                    var d = row as PayrollDataSet.PayEventEmpRow;
                    // Every listed amount must be exactly zero and D must be above zero. For
                    // example, Gross 0, D 500 and everything else 0 is removed, while D 0 (nothing
                    // at all) or D 500 with Gross 1 is kept. FBT amounts are not part of the test.
                    if (d.GrossA == 0m && 
                        d.UnusedAnnualOrLongServiceLeavePaymentLumpSumAA == 0m && 
                        d.UnusedAnnualOrLongServiceLeavePaymentLumpSumBA == 0m &&
                        d.UnusedAnnualOrLongServiceLeavePaymentLumpSumDA > 0m &&
                        d.UnusedAnnualOrLongServiceLeavePaymentLumpSumEA == 0m &&
                        d.OrdinaryTimeEarningsA == 0m &&
                        d.EmployerContributionsSuperannuationGuaranteeA == 0m &&
                        d.WorkplaceFeesA == 0m &&
                        d.WorkplaceGivingA == 0m &&
                        d.EmployerReportableA == 0m &&
                        d.TaxWithheldA == 0m &&
                        ds.Allowances.Where(r => r.EmpNo == d.EmploymentPayrollNumberId).AsDataView().Count == 0 &&
                        ds.ETP.Where(r => r.EmpNo == d.EmploymentPayrollNumberId).AsDataView().Count == 0)
                    {
                        toBeDiscarded.Add(d);
                    }
                    
                }

                // Removal happens in a second pass because taking rows out of Rows while
                // enumerating it would break the first loop. Rows.Remove detaches each row, so
                // later row counts no longer include it.
                foreach (var d in toBeDiscarded)
                    ds.PayEventEmp.Rows.Remove(d);
            }
            
            /// <summary>
            /// Runs the steps in a fixed order: remove, then populate, then serialize. Subclasses
            /// change the behaviour by overriding the steps rather than this method.
            /// </summary>
            public virtual string GeneratePayEventXml(PayrollDataSet pds)
            {
                // Must run before population, because population reads PayEventEmp.Rows.Count for
                // the record count and walks the same rows.
                DiscardPayeeHavingOnlyLumpSumD(pds);

                var payroll = PopulateSTPEvent(pds);
                // The STPDocument argument selects the protected overload below, not a recursive
                // call to this method.
                string xml = GeneratePayEventXml(payroll);

                return xml;
            }

            /// <summary>
            /// Serializes using the document's runtime type, so each version's subclass and its
            /// attributes decide the element names, including the root that is stripped afterwards.
            /// </summary>
            protected virtual string GeneratePayEventXml(STPDocument stpDocument)
            {
                var serializer = new XmlSerializer(stpDocument.GetType());
                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // its default xsi and xsd namespace declarations to the root element.
                namespaces.Add(string.Empty, string.Empty);
                // UTF-8 here makes the XML declaration read encoding="utf-8", although the result
                // is returned as a .NET string.
                using (var sww = new StringWriterWithEncoding(Encoding.UTF8))
                using (var writer = XmlWriter.Create(sww))
                {
                    serializer.Serialize(writer, stpDocument, namespaces);
                    string xml = sww.ToString();

					// Removes the root element's open and close tags for all three root names, so
					// the returned text is the XML declaration followed directly by the root's
					// child elements. Only these exact tag strings are matched.
					xml = xml.Replace("<STPDocument>", "");
					xml = xml.Replace("</STPDocument>", "");
					xml = xml.Replace("<STPDocument2018>", "");
					xml = xml.Replace("</STPDocument2018>", "");
					xml = xml.Replace("<STPDocument2020>", "");
					xml = xml.Replace("</STPDocument2020>", "");

					return xml;
                }
            }

            /// <summary>
            /// Same encoding-reporting writer as the outer one. This nested copy is the one the
            /// serializer above uses, because the name resolves to the nearest enclosing type.
            /// </summary>
            public sealed class StringWriterWithEncoding : StringWriter
            {
                private readonly Encoding encoding;

                public StringWriterWithEncoding(Encoding encoding)
                {
                    this.encoding = encoding;
                }

                public override Encoding Encoding
                {
                    get { return encoding; }
                }
            }
        }

        /// <summary>
        /// Uses the base behaviour unchanged: the 2018 population and removal of lump-sum-D-only
        /// payees.
        /// </summary>
        private class MessageXchangeXmlGeneratorState2018 : MessageXchangeXmlGeneratorState
        {
            public MessageXchangeXmlGeneratorState2018()
                : base(STPFactory.STPServiceState.State2018)
            {
        
            }

        }

        /// <summary>
        /// Reads the 2020 tables, nests remuneration details per payee, and keeps every payee row,
        /// because it turns the removal step into a no-op.
        /// </summary>
        private class MessageXchangeXmlGeneratorState2020 : MessageXchangeXmlGeneratorState
        {
            public MessageXchangeXmlGeneratorState2020()
                : base(STPFactory.STPServiceState.State2020)
            {

            }

            /// <summary>
            /// Same overall shape as the base method, but it reads the 2020 tables and builds a
            /// payee with a PayrollPeriod that holds remuneration entries, fringe benefits,
            /// deductions and superannuation lists in place of flat amount fields.
            /// </summary>
            protected override STPDocument PopulateSTPEvent(PayrollDataSet ds)
            {
                var stpDocument = _tx.CreateSTPDocument();
                // As in 2018, no header row gives an empty document and leaves the 2020 audit
                // table unread.
                if (ds.PayEvent2020.Count == 0)
                {
                    return stpDocument;
                }

                var payEvent = _tx.CreatePayEvent();
                stpDocument.PayEvent = payEvent;

                var rp = _tx.CreateReportingParty();
                rp.SoftwareInformationBusinessManagementSystemId = ds.PayEvent2020[0].SoftwareInformationBusinessManagementSystemId;
                rp.AustralianBusinessNumberId = ds.PayEvent2020[0].AustralianBusinessNumberId;
                rp.OrganisationDetailsOrganisationBranchC = ds.PayEvent2020[0].OrganisationDetailsOrganisationBranchC;
                rp.OrganisationName.DetailsOrganisationalNameT = ds.PayEvent2020[0].DetailsOrganisationalNameT;
                rp.OrganisationName.PersonUnstructuredNameFullNameT = ds.PayEvent2020[0].PersonUnstructuredNameFullNameT;
                rp.ElectronicContact.ElectronicMailAddressT = ds.PayEvent2020[0].ElectronicMailAddressT;
                rp.ElectronicContact.TelephoneMinimalN = ds.PayEvent2020[0].TelephoneMinimalN;
                rp.PayerPostalAddress.PostcodeT = ds.PayEvent2020[0].PostcodeT;
                rp.PayerPostalAddress.CountryC = ds.PayEvent2020[0].CountryC;

                if (string.IsNullOrWhiteSpace(rp.PayerPostalAddress.Line1T))
                {
                    if (!string.IsNullOrWhiteSpace(rp.PayerPostalAddress.Line2T))
                    {
                        rp.PayerPostalAddress.Line1T = rp.PayerPostalAddress.Line2T;
                        rp.PayerPostalAddress.Line2T = string.Empty;
                    }
                }

                rp.Payroll.PaymentRecordTransactionD = ds.PayEvent2020[0].PaymentRecordTransactionD;
                // No rows are removed in this version, so the count is every PayEventEmp2020 row,
                // including several rows that share one payroll number.
                rp.Payroll.InteractionRecordCt = ds.PayEventEmp2020.Rows.Count;
                rp.Payroll.MessageTimestampGenerationDt = ds.PayEvent2020[0].MessageTimestampGenerationDt;
                rp.Payroll.InteractionTransactionId = ds.PayEvent2020[0].InteractionTransactionId;
                rp.Payroll.AmendmentI = ds.PayEvent2020[0].AmendmentI;
                rp.Payroll.PayerPeriodTotals.IsUpdateEvent = ds.AuditNo2020[0].UpdateEventIndicator == 1;
                rp.Payroll.PayerPeriodTotals.PayAsYouGoWithholdingTaxWithheldA = Decimal.Round(ds.PayEvent2020[0].PayAsYouGoWithholdingTaxWithheldA, 2);
                rp.Payroll.PayerPeriodTotals.TotalGrossPaymentsWithholdingA = Decimal.Round(ds.PayEvent2020[0].TotalGrossPaymentsWithholdingA, 2);
                // The child support totals exist only in this version and are set through methods.
                // They get the same two-place banker's rounding as the other totals.
                rp.Payroll.PayerPeriodTotals.SetTotalChildSupportGarnisheeA(Decimal.Round(ds.PayEvent2020[0].TotalChildSupportGarnisheeA, 2));
                rp.Payroll.PayerPeriodTotals.SetTotalChildSupportWithholdingA(Decimal.Round(ds.PayEvent2020[0].TotalChildSupportWithholdingA, 2));
                
                rp.ReportingPartyDeclaration.SignatoryIdentifierT = ds.AuditNo2020[0].SignatoryId;
                rp.ReportingPartyDeclaration.SignatureD = DateTime.Now;
                rp.ReportingPartyDeclaration.StatementAcceptedI = true;

                payEvent.Rp = rp;

                var intermediary = _tx.CreateIntermediary();
                intermediary.Declaration.SignatureD = ds.PayEvent2020[0].IntSignatureD;
                // Same integer parse as in 2018: the value must print as an integer, and only 1
                // counts as accepted.
                intermediary.Declaration.StatementAcceptedI = int.Parse(ds.PayEvent2020[0].IntStatementAcceptedI.ToString()) == 1;

                payEvent.Int = intermediary;

                foreach (DataRow row in ds.PayEventEmp2020.Rows)
                {
                    // The typed row for the 2020 table. Its accessors throw StrongTypingException
                    // on DBNull, which is why some reads below are wrapped or checked first.
                    var d = row as PayrollDataSet.PayEventEmp2020Row;
                    var d1 = _tx.CreatePayEventEmp();
                    stpDocument.PayEventEmp.Add(d1);
                    var payee = _tx.CreatePayee();
                    d1.Payee = payee;
                    payee.Identifiers.TaxFileNumberId = row["TaxFileNumberId"].ToString();
                    // Payee ABN and employment basis code are new identifiers in this version.
                    // DBNull becomes "" through ToString.
                    payee.Identifiers.AustralianBusinessNumberId = row["AustralianBusinessNumberId"].ToString();
                    payee.Identifiers.EmploymentBasisCode = row["EmploymentBasisCode"].ToString();
                    payee.Identifiers.EmploymentPayrollNumberId = row["EmploymentPayrollNumberId"].ToString();
                    // Only the two name fields lose their accents. For example, "Zoë" becomes
                    // "Zoe". Address and contact fields are copied unchanged.
                    payee.PersonNameDetails.FamilyNameT = RemoveAccents(row["FamilyNameT"].ToString());
                    payee.PersonNameDetails.GivenNameT = RemoveAccents(row["GivenNameT"].ToString());
                    payee.PersonDemographicDetails.BirthDm = row["BirthDm"].ToString();
                    payee.PersonDemographicDetails.BirthM = row["BirthM"].ToString();
                    payee.PersonDemographicDetails.BirthY = row["BirthY"].ToString();
                    payee.AddressDetails.Line1T = row["Line1T"].ToString();
                    payee.AddressDetails.Line2T = row["Line2T"].ToString();
                    payee.AddressDetails.LocalityNameT = row["LocalityNameT"].ToString();
                    payee.AddressDetails.StateOrTerritoryC = row["StateOrTerritoryC"].ToString();
                    payee.AddressDetails.PostcodeT = row["PostcodeT"].ToString();
                    payee.AddressDetails.CountryC = row["CountryC"].ToString();

                    if (string.IsNullOrWhiteSpace(payee.AddressDetails.Line1T))
                    {
                        if (!string.IsNullOrWhiteSpace(payee.AddressDetails.Line2T))
                        {
                            payee.AddressDetails.Line1T = payee.AddressDetails.Line2T;
                            payee.AddressDetails.Line2T = string.Empty;
                        }
                    }

                    payee.ElectronicContact.ElectronicMailAddressT = row["ElectronicMailAddressT"].ToString();
                    payee.ElectronicContact.TelephoneMinimalN = row["TelephoneMinimalN"].ToString();
                    // In this version the final-event flag sits on the payee's PayrollPeriod. The
                    // same case-sensitive "Y" match applies.
                    payee.PayrollPeriod.PayrollEventFinalI = d.PayrollEventFinalI == "Y";

                    // The comparison ignores case, so "N" and "n" both skip every remuneration
                    // entry. An empty basis code is not "N", so it still gets entries.
                    if (!row["EmploymentBasisCode"].ToString().Equals("N", StringComparison.OrdinalIgnoreCase))
                    {
                        // Every row with the same payroll number adds one remuneration entry with
                        // that row's own amounts. The child collections are keyed by employee
                        // number only, so each entry holds all of them.
                        var remunerations = ds.PayEventEmp2020.AsEnumerable().Where(r => r.EmploymentPayrollNumberId == payee.Identifiers.EmploymentPayrollNumberId);
                        // For example, rows A and B both with payroll number E1 each produce a
                        // payee, and each of those payees gets two remuneration entries, one with
                        // A's amounts and one with B's.
                        foreach (var remunerationRow in remunerations)
                        {
                            var remuneration = _tx.CreateRemuneration();
                            // Every entry built here carries this one fixed stream code, and no
                            // other code is produced.
                            remuneration.IncomeStreamTypeC = "SAW";
                            remuneration.IncomeTaxPayAsYouGoWithholdingTaxWithheldA = remunerationRow.TaxWithheldA;
                            remuneration.GrossA = remunerationRow.GrossA;
                            // A DBNull column makes the typed getter throw StrongTypingException,
                            // and the catch turns that into null, so a missing bonus amount leaves
                            // the field null instead of 0. Overtime below works the same way.
                            try
                            {
                                remuneration.GrossBonusesAndCommissionsA = remunerationRow.GrossBonusesAndCommissionsA;
                            }
                            catch (System.Data.StrongTypingException)
                            {
                                remuneration.GrossBonusesAndCommissionsA = null;
                            }
                            try
                            {
                                remuneration.OvertimePaymentA = remunerationRow.OvertimePaymentA;
                            }
                            catch (System.Data.StrongTypingException)
                            {
                                remuneration.OvertimePaymentA = null;
                            }

                            // Allowances are attached per remuneration entry, not per payee, and
                            // are matched by payroll number only. Each entry therefore repeats the
                            // full allowance list.
                            var allowances = ds.Allowances2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                            foreach (var allowance in allowances)
                            {
                                var auText = _tx.CreateAllowance();
                                auText.TypeC = allowance.TypeC;
                                auText.IndividualNonBusinessEmploymentAllowancesA = allowance.IndividualNonBusinessEmploymentAllowancesA;
                                if (string.IsNullOrWhiteSpace(allowance.OtherAllowanceTypeDe))
                                {
                                    auText.OtherAllowanceTypeDe = string.Empty;
                                }
                                else
                                {
                                    // Same 40-character cut as in 2018: longer text keeps its
                                    // first 40 characters.
                                    if (allowance.OtherAllowanceTypeDe.Length > 40)
                                    {
                                        auText.OtherAllowanceTypeDe = allowance.OtherAllowanceTypeDe.Substring(0, 40);
                                    }
                                    else
                                    {
                                        auText.OtherAllowanceTypeDe = allowance.OtherAllowanceTypeDe;
                                    }
                                }

                                remuneration.AllowanceCollection.Add(auText);
                            }

                            // Paid leave, salary sacrifice, termination payment and lump sum rows
                            // are all matched by payroll number alone, so every remuneration entry
                            // for that number gets the same full list of each.
                            var paidLeaves = ds.PaidLeave2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                            foreach (var paidLeaveRow in paidLeaves)
                            {
                                var paidLeave = _tx.CreatePaidLeave();
                                paidLeave.PaymentA = paidLeaveRow.PaymentA;
                                paidLeave.TypeC = paidLeaveRow.TypeC;
                                remuneration.PaidLeaveCollection.Add(paidLeave);
                            }

                            var salarySacrifices = ds.SalarySacrifice2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                            foreach (var salarySacrificeRow in salarySacrifices)
                            {
                                var salarySacrifice = _tx.CreateSalarySacrifice();
                                salarySacrifice.PaymentA = salarySacrificeRow.PaymentA;
                                salarySacrifice.TypeC = salarySacrificeRow.TypeC;
                                remuneration.SalarySacrificeCollection.Add(salarySacrifice);
                            }

                            var eTPdetails = ds.ETP2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                            foreach (var etPdetail in eTPdetails)
                            {
                                var endPayment = _tx.CreateEmploymentTerminationPayment();
                                endPayment.TypeC = etPdetail.TypeC;
                                endPayment.PaymentRecordPaymentEffectiveD = etPdetail.PaymentRecordPaymentEffectiveD;
                                endPayment.SuperannuationTaxFreeComponentA = etPdetail.SuperannuationTaxFreeComponentA;
                                endPayment.SuperannuationEmploymentTerminationTaxableComponentTotalA = etPdetail.SuperannuationEmploymentTerminationTaxableComponentTotalA;
                                endPayment.TaxWithheldA = etPdetail.TaxWithheldA;
                                remuneration.EmploymentTerminationPaymentCollection.Add(endPayment);
                            }

                            // Financial year and amount are copied as they are. The amounts in
                            // these lists are not formatted with F2.
                            var lumpsums = ds.LumpSums2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                            foreach (var lumpsum in lumpsums)
                            {
                                var lplp = _tx.CreateLumpSumPaymentA();
                                lplp.TypeC = lumpsum.TypeC;
                                lplp.FinancialY = lumpsum.FinancialY;
                                lplp.PaymentsA = lumpsum.PaymentsA;
                                remuneration.LumpSumPaymentCollection.Add(lplp);
                            }

                            // The entry is added only after all its child lists are filled.
                            payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.RemunerationCollection.Add(remuneration);
                        }
                    }

                    if (!string.IsNullOrEmpty(row["StartD"].ToString()))
                    {
                        payee.PayrollPeriod.StartD = d.StartD;
                    }

                    if (!string.IsNullOrEmpty(row["EndD"].ToString()))
                    {
                        payee.PayrollPeriod.EndD = d.EndD;
                    }

                    if (!string.IsNullOrEmpty(row["EmploymentStartD"].ToString()))
                    {
                        payee.EmployerConditions.EmploymentStartD = d.EmploymentStartD;
                    }

                    if (!string.IsNullOrEmpty(row["EmploymentEndD"].ToString()))
                    {
                        payee.EmployerConditions.EmploymentEndD = d.EmploymentEndD;
                    }

                    // The column is checked through the raw row first because reading the typed
                    // property when the value is DBNull would throw. The same guard-then-read
                    // pattern covers the payroll period and employment dates above.
                    if (!string.IsNullOrEmpty(row["EmploymentBasisCode"].ToString()))
                    {
                        payee.EmployerConditions.SetEmploymentBasisCode(d.EmploymentBasisCode);
                    }

                    // Unlike the columns above, these codes are checked through the typed
                    // property. An empty string skips the setter.
                    if (!string.IsNullOrEmpty(d.CessationTypeC))
                    {
                        payee.EmployerConditions.SetCessationTypeCode(d.CessationTypeC);
                    }

                    // Set for every payee, even when the amount is 0, after two-place banker's
                    // rounding.
                    payee.EmployerConditions.SetTaxOffsetClaimTotalA(Decimal.Round(d.TaxOffsetClaimTotalA, 2));

                    if (!string.IsNullOrEmpty(d.TaxTreatmentC))
                    {
                        payee.EmployerConditions.SetTaxTreatmentCode(d.TaxTreatmentC);
                    }

                    // Each matching fringe benefit row becomes one entry. Its amount is written
                    // with F2, so 12.5 becomes "12.50".
                    var fringeBenefits = ds.FringeBenefits2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                    foreach (var fringeBenefit in fringeBenefits)
                    {
                        var fb = _tx.CreateIncomeFringeBenefitsReportable();
                        fb.TypeC = fringeBenefit.FringeBenefitsReportableExemptionC;
                        fb.A = fringeBenefit.A.ToString("F2", CultureInfo.InvariantCulture);
                        payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.IncomeFringeBenefitsReportableCollection.Add(fb);
                    }

                    // The deduction codes in this version are single letters. As before, any
                    // non-zero amount, negative or positive, adds an item and zero adds none.
                    if (d.WorkplaceGivingA != 0)
                    {
                        var devItem1 = _tx.CreateDeductionItem();
                        devItem1.TypeC = "W";
                        devItem1.A = d.WorkplaceGivingA.ToString("F2", CultureInfo.InvariantCulture);
                        payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.DeductionItem.Add(devItem1);
                    }

                    if (d.WorkplaceFeesA != 0)
                    {
                        var devItem2 = _tx.CreateDeductionItem();
                        devItem2.TypeC = "F";
                        devItem2.A = d.WorkplaceFeesA.ToString("F2", CultureInfo.InvariantCulture);
                        payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.DeductionItem.Add(devItem2);
                    }

                    // Child support garnishee and withholding amounts add two more deduction
                    // items, both under the same non-zero rule.
                    if (d.ChildSupportGarnisheeA != 0)
                    {
                        var devItem3 = _tx.CreateDeductionItem();
                        devItem3.TypeC = "G";
                        devItem3.A = d.ChildSupportGarnisheeA.ToString("F2", CultureInfo.InvariantCulture);
                        payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.DeductionItem.Add(devItem3);
                    }

                    if (d.ChildSupportWithholdingA != 0)
                    {
                        var devItem4 = _tx.CreateDeductionItem();
                        devItem4.TypeC = "D";
                        devItem4.A = d.ChildSupportWithholdingA.ToString("F2", CultureInfo.InvariantCulture);
                        payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.DeductionItem.Add(devItem4);
                    }

                    // Superannuation entries are linked by payroll number, and their year-to-date
                    // amount is copied without formatting.
                    var contributions = ds.Superannuation2020.AsEnumerable().Where(r => r.EmpNo == payee.Identifiers.EmploymentPayrollNumberId);
                    foreach (var contribution in contributions)
                    {
                        var contributionRow = _tx.CreateSuperannuationContribution();
                        contributionRow.EntitlementTypeC = contribution.EntitlementTypeC;
                        contributionRow.EmployerContributionsYearToDateA = contribution.EmployerContributionsYearToDateA;
                        payee.PayrollPeriod.RemunerationIncomeTaxPayAsYouGoWithholding.SuperannuationContributionCollection.Add(contributionRow);
                    }
                }

                return stpDocument;
            }

            /// <summary>
            /// Canonical decomposition (FormD) splits an accented letter into its base letter plus
            /// a combining mark, and dropping the marks keeps the base: "José" becomes "Jose". A
            /// character with no decomposition, such as "ø", is kept unchanged. The name must not
            /// be null.
            /// </summary>
            private string RemoveAccents(string name)
            {
                // Without this step a precomposed "é" is a single character with no separate mark
                // to drop.
                string normalized = name.Normalize(NormalizationForm.FormD);

                var builder = new StringBuilder();
                foreach (char c in normalized)
                {
                    // Only NonSpacingMark characters are dropped. Spacing and enclosing marks, and
                    // every other category, stay in the result.
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    {
                        builder.Append(c);
                    }
                }

                return builder.ToString();
            }

            /// <summary>
            /// Empty on purpose: in this version every PayEventEmp row is kept, including those
            /// that carry only a lump sum D amount, and the dataset is not changed.
            /// </summary>
            protected override void DiscardPayeeHavingOnlyLumpSumD(PayrollDataSet ds)
            {
            }
        }
    }
}
