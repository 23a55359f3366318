/*
 * Chooses, for the configured payroll event version, which concrete classes and stored procedure
 * names the STP code uses. The version is the StpService string of the MXCParameters loaded from
 * the database, which STPExtensions turns into an STPServiceState. STPFactory's parameterless
 * methods repeat that load on every call, while its overloads that take a state use the one given.
 * STPTransaction captures a state once, so that everything it hands out belongs to the same
 * version. Each Create method instantiates the nested 2018 class for State2018 and the 2020 class
 * otherwise, and returns it typed as the shared base type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// Binds one STPServiceState at construction. Every procedure name, generator and document part
    /// it produces then belongs to that version, and no database read happens per call.
    /// </summary>
    public sealed class STPTransaction
    {
        /// <summary>
        /// Set once by the constructor and read by every method of this class.
        /// </summary>
        private STPFactory.STPServiceState _state;

        /// <summary>
        /// The state usually comes from STPFactory.CreateSTPTransaction, which passes either a
        /// given state or the one read from the database.
        /// </summary>
        public STPTransaction(STPFactory.STPServiceState state)
        {
            _state = state;
        }

        /// <summary>
        /// Delegates to the two-argument STPFactory overload, so a name missing from the
        /// translation map comes back unchanged.
        /// </summary>
        public string GetStoredProcedureName(string defaultName)
        {
            return STPFactory.GetStoredProcedureName(defaultName, _state);
        }

        /// <summary>
        /// Hands the bound state to STPFactory instead of building the state object here.
        /// </summary>
        internal PayrollManager.PayrollManagerState CreatePayrollManagerState()
        {
            return STPFactory.CreatePayrollManagerState(_state);
        }

        /// <summary>
        /// Same delegation as above, so the generator is created for the bound version.
        /// </summary>
        public MessageXchangeXmlGenerator CreateMessageXchangeXmlGenerator()
        {
            return STPFactory.CreateMessageXchangeXmlGenerator(_state);
        }

        /// <summary>
        /// Repeats STPFactory.Create here: State2018 selects T1, and any other state selects T2.
        /// Activator instantiates that type through its public parameterless constructor, and the
        /// result is cast to T. Every caller in this class passes _state.
        /// </summary>
        private T Create<T, T1, T2>(STPFactory.STPServiceState state)
        {
            return (T)Activator.CreateInstance(state == STPFactory.STPServiceState.State2018 ? typeof(T1) : typeof(T2));
        }

        /// <summary>
        /// Every Create method below follows this pattern and differs only in the base type and its
        /// two nested version classes. Here, State2020 gives a new STPDocument.STPDocument2020
        /// typed as STPDocument.
        /// </summary>
        public STPDocument CreateSTPDocument()
        {
            return Create<STPDocument, STPDocument.STPDocument2018, STPDocument.STPDocument2020>(_state);
        }

        public PayEventEmp CreatePayEventEmp()
        {
            return Create<PayEventEmp, PayEventEmp.PayEventEmp2018, PayEventEmp.PayEventEmp2020>(_state);
        }

        public PayEvent CreatePayEvent()
        {
            return Create<PayEvent, PayEvent.PayEvent2018, PayEvent.PayEvent2020>(_state);
        }

        public ReportingParty CreateReportingParty()
        {
            return Create<ReportingParty, ReportingParty.ReportingParty2018, ReportingParty.ReportingParty2020>(_state);
        }

        public Intermediary CreateIntermediary()
        {
            return Create<Intermediary, Intermediary.Intermediary2018, Intermediary.Intermediary2020>(_state);
        }

        public PayerName CreatePayerName()
        {
            return Create<PayerName, PayerName.PayerName2018, PayerName.PayerName2020>(_state);
        }

        public ElectronicContact CreateElectronicContact()
        {
            return Create<ElectronicContact, ElectronicContact.ElectronicContact2018, ElectronicContact.ElectronicContact2020>(_state);
        }

        public ElectronicContactEmp CreateElectronicContactEmp()
        {
            return Create<ElectronicContactEmp, ElectronicContactEmp.ElectronicContactEmp2018, ElectronicContactEmp.ElectronicContactEmp2020>(_state);
        }

        public PostalAddress CreatePostalAddress()
        {
            return Create<PostalAddress, PostalAddress.PostalAddress2018, PostalAddress.PostalAddress2020>(_state);
        }

        public AddressDetails CreateAddressDetails()
        {
            return Create<AddressDetails, AddressDetails.AddressDetails2018, AddressDetails.AddressDetails2020>(_state);
        }

        public Payroll CreatePayroll()
        {
            return Create<Payroll, Payroll.Payroll2018, Payroll.Payroll2020>(_state);
        }

        public PayrollIncomeTaxAndRemuneration CreatePayrollIncomeTaxAndRemuneration()
        {
            return Create<PayrollIncomeTaxAndRemuneration, PayrollIncomeTaxAndRemuneration.PayrollIncomeTaxAndRemuneration2018, PayrollIncomeTaxAndRemuneration.PayrollIncomeTaxAndRemuneration2020>(_state);
        }

        public Remuneration CreateRemuneration()
        {
            return Create<Remuneration, Remuneration.Remuneration2018, Remuneration.Remuneration2020>(_state);
        }

        public Declaration CreateDeclaration()
        {
            return Create<Declaration, Declaration.Declaration2018, Declaration.Declaration2020>(_state);
        }

        public Payee CreatePayee()
        {
            return Create<Payee, Payee.Payee2018, Payee.Payee2020>(_state);
        }

        public Identifiers CreateIdentifiers()
        {
            return Create<Identifiers, Identifiers.Identifiers2018, Identifiers.Identifiers2020>(_state);
        }

        public PersonNameDetails CreatePersonNameDetails()
        {
            return Create<PersonNameDetails, PersonNameDetails.PersonNameDetails2018, PersonNameDetails.PersonNameDetails2020>(_state);
        }

        public PersonDemographicDetails CreatePersonDemographicDetails()
        {
            return Create<PersonDemographicDetails, PersonDemographicDetails.PersonDemographicDetails2018, PersonDemographicDetails.PersonDemographicDetails2020>(_state);
        }

        public EmployerConditions CreateEmployerConditions()
        {
            return Create<EmployerConditions, EmployerConditions.EmployerConditions2018, EmployerConditions.EmployerConditions2020>(_state);
        }

        public PaidLeave CreatePaidLeave()
        {
            return Create<PaidLeave, PaidLeave.PaidLeave2018, PaidLeave.PaidLeave2020>(_state);
        }

        public SalarySacrifice CreateSalarySacrifice()
        {
            return Create<SalarySacrifice, SalarySacrifice.SalarySacrifice2018, SalarySacrifice.SalarySacrifice2020>(_state);
        }

        public RemunerationIncomeTaxPayAsYouGoWithholding CreateRemunerationIncomeTaxPayAsYouGoWithholding()
        {
            return Create<RemunerationIncomeTaxPayAsYouGoWithholding, RemunerationIncomeTaxPayAsYouGoWithholding.RemunerationIncomeTaxPayAsYouGoWithholding2018, RemunerationIncomeTaxPayAsYouGoWithholding.RemunerationIncomeTaxPayAsYouGoWithholding2020>(_state);
        }

        public PayrollPeriod CreatePayrollPeriod()
        {
            return Create<PayrollPeriod, PayrollPeriod.PayrollPeriod2018, PayrollPeriod.PayrollPeriod2020>(_state);
        }

        public IndividualNonBusiness CreateIndividualNonBusiness()
        {
            return Create<IndividualNonBusiness, IndividualNonBusiness.IndividualNonBusiness2018, IndividualNonBusiness.IndividualNonBusiness2020>(_state);
        }

        public EmploymentTerminationPayment CreateEmploymentTerminationPayment()
        {
            return Create<EmploymentTerminationPayment, EmploymentTerminationPayment.EmploymentTerminationPayment2018, EmploymentTerminationPayment.EmploymentTerminationPayment2020>(_state);
        }

        public Allowance CreateAllowance()
        {
            return Create<Allowance, Allowance.Allowance2018, Allowance.Allowance2020>(_state);
        }

        public SuperannuationContribution CreateSuperannuationContribution()
        {
            return Create<SuperannuationContribution, SuperannuationContribution.SuperannuationContribution2018, SuperannuationContribution.SuperannuationContribution2020>(_state);
        }

        public LumpSumPaymentA CreateLumpSumPaymentA()
        {
            return Create<LumpSumPaymentA, LumpSumPaymentA.LumpSumPaymentA2018, LumpSumPaymentA.LumpSumPaymentA2020>(_state);
        }

        public FBTTaxable CreateFBTTaxable()
        {
            return Create<FBTTaxable, FBTTaxable.FBTTaxable2018, FBTTaxable.FBTTaxable2020>(_state);
        }

        public FBTExempt CreateFBTExempt()
        {
            return Create<FBTExempt, FBTExempt.FBTExempt2018, FBTExempt.FBTExempt2020>(_state);
        }

        public DeductionItem CreateDeductionItem()
        {
            return Create<DeductionItem, DeductionItem.DeductionItem2018, DeductionItem.DeductionItem2020>(_state);
        }

        /// <summary>
        /// Adding a part type means adding a method here and in both STPFactory groups, plus 2018
        /// and 2020 nested classes with public parameterless constructors.
        /// </summary>
        public IncomeFringeBenefitsReportable CreateIncomeFringeBenefitsReportable()
        {
            return Create<IncomeFringeBenefitsReportable, IncomeFringeBenefitsReportable.IncomeFringeBenefitsReportable2018, IncomeFringeBenefitsReportable.IncomeFringeBenefitsReportable2020>(_state);
        }
    }

    /// <summary>
    /// Converts between the PAYEVNT strings stored in MXCParameters.StpService and STPServiceState
    /// values through one two-entry table.
    /// </summary>
    public static class STPExtensions
    {
        /// <summary>
        /// The keys are the STPFactory constants, and each state appears once, so the reverse scan
        /// in EnumToPayEvnt finds at most one match.
        /// </summary>
        private static readonly Dictionary<string, STPFactory.STPServiceState> _translations = new Dictionary<string, STPFactory.STPServiceState>
        {
            { STPFactory.PAYEVNT2018, STPFactory.STPServiceState.State2018 },
            { STPFactory.PAYEVNT2020, STPFactory.STPServiceState.State2020 }
        };
        /// <summary>
        /// The extension receiver is never read, and only stpService decides the result, so callers
        /// can invoke it on any state. An unknown string throws ArgumentException, including one
        /// that differs only in case because the default comparer is ordinal. A null string makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        public static STPFactory.STPServiceState PayEvntToEnum(this STPFactory.STPServiceState state, string stpService)
        {
            if (!_translations.ContainsKey(stpService))
                throw new ArgumentException("Invalid STPFactory context state string supplied.");

            return _translations[stpService];
        }

        /// <summary>
        /// Linear scan of the two entries: State2020 returns "PAYEVNT2020". A value outside the
        /// table, such as an integer cast to the enum, falls through to the exception.
        /// </summary>
        public static string EnumToPayEvnt(this STPFactory.STPServiceState state)
        {
            foreach (KeyValuePair<string, STPFactory.STPServiceState> kvp in _translations)
            {
                if (kvp.Value == state)
                    return kvp.Key;
            }
            throw new ArgumentException("Invalid STPFactory context state supplied.");
        }
    }
    /// <summary>
    /// Each parameterless method resolves the version on its own through StpServiceState.
    /// CreateSTPTransaction fixes one version for a series of calls.
    /// </summary>
    public static class STPFactory
    {
        /// <summary>
        /// The Description texts match the literals in _payEvntToLiteralMap.
        /// </summary>
        public enum STPServiceState
        {
            [Description("Payroll Event 2018")]
            State2018,
            [Description("Payroll Event 2020")]
            State2020
        }

        /// <summary>
        /// These strings are the values kept in MXCParameters.StpService and the keys of both
        /// string tables.
        /// </summary>
        public const string PAYEVNT2018 = "PAYEVNT2018";
        public const string PAYEVNT2020 = "PAYEVNT2020";

        /// <summary>
        /// Drives PayEvntToLiteral and LiteralToPayEvnt. For example, PAYEVNT2018 maps to "Payroll
        /// Event 2018".
        /// </summary>
        private static readonly Dictionary<string, string> _payEvntToLiteralMap = new Dictionary<string, string>()
        {
            { PAYEVNT2018, "Payroll Event 2018" },
            { PAYEVNT2020, "Payroll Event 2020" }
        };

        /// <summary>
        /// Loads MXCParameters with the "PROADM" argument on each read and converts its StpService.
        /// An unrecognised StpService value surfaces here as the ArgumentException from
        /// PayEvntToEnum.
        /// </summary>
        public static STPServiceState StpServiceState
        {
            get
            {
                var mxcParams = ExtensibleParameter.FromDatabase<MXCParameters>("PROADM");
                // State2018 is only the receiver needed to call the extension, and PayEvntToEnum
                // does not use it.
                return STPServiceState.State2018.PayEvntToEnum(mxcParams.StpService);
            }
        }

        /// <summary>
        /// Uses a direct indexer lookup, so any string other than the two constants throws
        /// KeyNotFoundException rather than ArgumentException.
        /// </summary>
        public static string PayEvntToLiteral(string s)
        {
            return _payEvntToLiteralMap[s];
        }

        /// <summary>
        /// Reverse of PayEvntToLiteral, using an ordinal, case-sensitive comparison. "Payroll Event
        /// 2020" gives "PAYEVNT2020", while "payroll event 2020" throws ArgumentException.
        /// </summary>
        public static string LiteralToPayEvnt(string s)
        {
            foreach (KeyValuePair<string, string> kvp in _payEvntToLiteralMap)
            {
                if (kvp.Value.Equals(s, StringComparison.Ordinal))
                    return kvp.Key;
            }
            throw new ArgumentException("Invalid STPFactory PayEvnt supplied.");
        }

        #region MAP 202x SP NAMES TO 2018 USED BY APPLICATION
        /// <summary>
        /// The keys are the 2018 procedure names the calling code passes in. State2018 maps each
        /// name to itself, and State2020 maps it to the same name with a "_2020" suffix. Every
        /// state needs an entry here, because GetStoredProcedureName indexes this outer map without
        /// checking.
        /// </summary>
        private static readonly Dictionary<STPServiceState, Dictionary<string, string>> _spNameTranslationMap = new Dictionary<STPServiceState, Dictionary<string, string>>
        {
            { STPServiceState.State2018, new Dictionary<string, string>
                {
                    { "srvpp_get_stp_payevent_data", "srvpp_get_stp_payevent_data" },
                    { "srvpp_stp_validation", "srvpp_stp_validation" },
                    { "srvpp_stp_reconciliation", "srvpp_stp_reconciliation" },
                    { "srvpp_submit_stp_update", "srvpp_submit_stp_update" },
                }
            },
            { STPServiceState.State2020, new Dictionary<string, string>
                {
                    { "srvpp_get_stp_payevent_data", "srvpp_get_stp_payevent_data_2020" },
                    { "srvpp_stp_validation", "srvpp_stp_validation_2020" },
                    { "srvpp_stp_reconciliation", "srvpp_stp_reconciliation_2020" },
                    { "srvpp_submit_stp_update", "srvpp_submit_stp_update_2020" },
                }
            },
        };

        /// <summary>
        /// Resolves the version from the database before translating, so each call costs a
        /// parameter load.
        /// </summary>
        public static string GetStoredProcedureName(string defaultName)
        {
            return GetStoredProcedureName(defaultName, StpServiceState);
        }

        public static string GetStoredProcedureName(string defaultName, STPServiceState state)
        {
            // Names outside the table pass through unchanged. Under State2020,
            // srvpp_stp_validation becomes srvpp_stp_validation_2020, while any other procedure
            // name is returned as given for both versions.
            if ( !_spNameTranslationMap[state].ContainsKey(defaultName) )
                return defaultName;

            return _spNameTranslationMap[state][defaultName];
        }
        #endregion

        /// <summary>
        /// Chooses T1 only for State2018, and every other state, State2020 included, yields T2.
        /// Activator needs a public parameterless constructor on the chosen type. The cast throws
        /// InvalidCastException if that type neither is nor derives from T.
        /// </summary>
        private static T Create<T, T1, T2>(STPServiceState state)
        {
            return (T)Activator.CreateInstance(state == STPServiceState.State2018 ? typeof(T1) : typeof(T2));
        }

        /// <summary>
        /// This method and each parameterless one after it forward to their overload with the state
        /// read from the database. Two such calls can therefore produce different versions if
        /// StpService changes between them.
        /// </summary>
        internal static PayrollManager.PayrollManagerState CreatePayrollManagerState()
        {
            return STPFactory.CreatePayrollManagerState(StpServiceState);
        }

        public static MessageXchangeXmlGenerator CreateMessageXchangeXmlGenerator()
        {
            return STPFactory.CreateMessageXchangeXmlGenerator(StpServiceState);
        }

        public static STPDocument CreateSTPDocument()
        {
            return STPFactory.CreateSTPDocument(StpServiceState);
        }

        public static PayEventEmp CreatePayEventEmp()
        {
            return STPFactory.CreatePayEventEmp(StpServiceState);
        }

        public static PayEvent CreatePayEvent()
        {
            return STPFactory.CreatePayEvent(StpServiceState);
        }

        public static ReportingParty CreateReportingParty()
        {
            return STPFactory.CreateReportingParty(StpServiceState);
        }

        public static Intermediary CreateIntermediary()
        {
            return STPFactory.CreateIntermediary(StpServiceState);
        }

        public static PayerName CreatePayerName()
        {
            return STPFactory.CreatePayerName(StpServiceState);
        }

        public static ElectronicContact CreateElectronicContact()
        {
            return STPFactory.CreateElectronicContact(StpServiceState);
        }

        public static ElectronicContactEmp CreateElectronicContactEmp()
        {
            return STPFactory.CreateElectronicContactEmp(StpServiceState);
        }

        public static PostalAddress CreatePostalAddress()
        {
            return STPFactory.CreatePostalAddress(StpServiceState);
        }

        public static AddressDetails CreateAddressDetails()
        {
            return STPFactory.CreateAddressDetails(StpServiceState);
        }

        public static Payroll CreatePayroll()
        {
            return STPFactory.CreatePayroll(StpServiceState);
        }

        public static PayrollIncomeTaxAndRemuneration CreatePayrollIncomeTaxAndRemuneration()
        {
            return STPFactory.CreatePayrollIncomeTaxAndRemuneration(StpServiceState);
        }

        public static Remuneration CreateRemuneration()
        {
            return STPFactory.CreateRemuneration(StpServiceState);
        }

        public static Declaration CreateDeclaration()
        {
            return STPFactory.CreateDeclaration(StpServiceState);
        }

        public static Payee CreatePayee()
        {
            return STPFactory.CreatePayee(StpServiceState);
        }

        public static Identifiers CreateIdentifiers()
        {
            return STPFactory.CreateIdentifiers(StpServiceState);
        }

        public static PersonNameDetails CreatePersonNameDetails()
        {
            return STPFactory.CreatePersonNameDetails(StpServiceState);
        }

        public static PersonDemographicDetails CreatePersonDemographicDetails()
        {
            return STPFactory.CreatePersonDemographicDetails(StpServiceState);
        }

        public static EmployerConditions CreateEmployerConditions()
        {
            return STPFactory.CreateEmployerConditions(StpServiceState);
        }

        public static RemunerationIncomeTaxPayAsYouGoWithholding CreateRemunerationIncomeTaxPayAsYouGoWithholding()
        {
            return STPFactory.CreateRemunerationIncomeTaxPayAsYouGoWithholding(StpServiceState);
        }

        public static PayrollPeriod CreatePayrollPeriod()
        {
            return STPFactory.CreatePayrollPeriod(StpServiceState);
        }

        public static IndividualNonBusiness CreateIndividualNonBusiness()
        {
            return STPFactory.CreateIndividualNonBusiness(StpServiceState);
        }

        public static EmploymentTerminationPayment CreateEmploymentTerminationPayment()
        {
            return STPFactory.CreateEmploymentTerminationPayment(StpServiceState);
        }

        public static Allowance CreateAllowance()
        {
            return STPFactory.CreateAllowance(StpServiceState);
        }

        public static PaidLeave CreatePaidLeave()
        {
            return STPFactory.CreatePaidLeave(StpServiceState);
        }

        public static SalarySacrifice CreateSalarySacrifice()
        {
            return STPFactory.CreateSalarySacrifice(StpServiceState);
        }

        public static SuperannuationContribution CreateSuperannuationContribution()
        {
            return STPFactory.CreateSuperannuationContribution(StpServiceState);
        }

        public static LumpSumPaymentA CreateLumpSumPaymentA()
        {
            return STPFactory.CreateLumpSumPaymentA(StpServiceState);
        }

        public static FBTTaxable CreateFBTTaxable()
        {
            return STPFactory.CreateFBTTaxable(StpServiceState);
        }

        public static FBTExempt CreateFBTExempt()
        {
            return STPFactory.CreateFBTExempt(StpServiceState);
        }

        public static DeductionItem CreateDeductionItem()
        {
            return STPFactory.CreateDeductionItem(StpServiceState);
        }

        public static IncomeFringeBenefitsReportable CreateIncomeFringeBenefitsReportable()
        {
            return STPFactory.CreateIncomeFringeBenefitsReportable(StpServiceState);
        }

        /// <summary>
        /// The overloads that take a state, from here on, do no database access and build the
        /// object for exactly the version passed in.
        /// </summary>
        internal static PayrollManager.PayrollManagerState CreatePayrollManagerState(STPServiceState state)
        {
            return PayrollManager.PayrollManagerState.Create(state);
        }

        /// <summary>
        /// Unlike the part types, the generator is a single class that receives the state itself
        /// instead of being chosen by Create.
        /// </summary>
        public static MessageXchangeXmlGenerator CreateMessageXchangeXmlGenerator(STPServiceState state)
        {
            return new MessageXchangeXmlGenerator(state);
        }

        /// <summary>
        /// For State2018 this returns a new STPDocument.STPDocument2018, and for State2020 a new
        /// STPDocument.STPDocument2020.
        /// </summary>
        public static STPDocument CreateSTPDocument(STPServiceState state)
        {
            return Create<STPDocument, STPDocument.STPDocument2018, STPDocument.STPDocument2020>(state);
        }

        public static PayEventEmp CreatePayEventEmp(STPServiceState state)
        {
            return Create<PayEventEmp, PayEventEmp.PayEventEmp2018, PayEventEmp.PayEventEmp2020>(state);
        }

        public static PayEvent CreatePayEvent(STPServiceState state)
        {
            return Create<PayEvent, PayEvent.PayEvent2018, PayEvent.PayEvent2020>(state);
        }

        public static ReportingParty CreateReportingParty(STPServiceState state)
        {
            return Create<ReportingParty, ReportingParty.ReportingParty2018, ReportingParty.ReportingParty2020>(state);
        }

        public static Intermediary CreateIntermediary(STPServiceState state)
        {
            return Create<Intermediary, Intermediary.Intermediary2018, Intermediary.Intermediary2020>(state);
        }

        public static PayerName CreatePayerName(STPServiceState state)
        {
            return Create<PayerName, PayerName.PayerName2018, PayerName.PayerName2020>(state);
        }

        public static ElectronicContact CreateElectronicContact(STPServiceState state)
        {
            return Create<ElectronicContact, ElectronicContact.ElectronicContact2018, ElectronicContact.ElectronicContact2020>(state);
        }

        public static ElectronicContactEmp CreateElectronicContactEmp(STPServiceState state)
        {
            return Create<ElectronicContactEmp, ElectronicContactEmp.ElectronicContactEmp2018, ElectronicContactEmp.ElectronicContactEmp2020>(state);
        }

        public static PostalAddress CreatePostalAddress(STPServiceState state)
        {
            return Create<PostalAddress, PostalAddress.PostalAddress2018, PostalAddress.PostalAddress2020>(state);
        }

        public static AddressDetails CreateAddressDetails(STPServiceState state)
        {
            return Create<AddressDetails, AddressDetails.AddressDetails2018, AddressDetails.AddressDetails2020>(state);
        }

        public static Payroll CreatePayroll(STPServiceState state)
        {
            return Create<Payroll, Payroll.Payroll2018, Payroll.Payroll2020>(state);
        }

        public static PayrollIncomeTaxAndRemuneration CreatePayrollIncomeTaxAndRemuneration(STPServiceState state)
        {
            return Create<PayrollIncomeTaxAndRemuneration, PayrollIncomeTaxAndRemuneration.PayrollIncomeTaxAndRemuneration2018, PayrollIncomeTaxAndRemuneration.PayrollIncomeTaxAndRemuneration2020>(state);
        }

        public static Remuneration CreateRemuneration(STPServiceState state)
        {
            return Create<Remuneration, Remuneration.Remuneration2018, Remuneration.Remuneration2020>(state);
        }

        public static Declaration CreateDeclaration(STPServiceState state)
        {
            return Create<Declaration, Declaration.Declaration2018, Declaration.Declaration2020>(state);
        }

        public static Payee CreatePayee(STPServiceState state)
        {
            return Create<Payee, Payee.Payee2018, Payee.Payee2020>(state);
        }

        public static Identifiers CreateIdentifiers(STPServiceState state)
        {
            return Create<Identifiers, Identifiers.Identifiers2018, Identifiers.Identifiers2020>(state);
        }

        public static PersonNameDetails CreatePersonNameDetails(STPServiceState state)
        {
            return Create<PersonNameDetails, PersonNameDetails.PersonNameDetails2018, PersonNameDetails.PersonNameDetails2020>(state);
        }

        public static PersonDemographicDetails CreatePersonDemographicDetails(STPServiceState state)
        {
            return Create<PersonDemographicDetails, PersonDemographicDetails.PersonDemographicDetails2018, PersonDemographicDetails.PersonDemographicDetails2020>(state);
        }

        public static EmployerConditions CreateEmployerConditions(STPServiceState state)
        {
            return Create<EmployerConditions, EmployerConditions.EmployerConditions2018, EmployerConditions.EmployerConditions2020>(state);
        }

        public static PaidLeave CreatePaidLeave(STPServiceState state)
        {
            return Create<PaidLeave, PaidLeave.PaidLeave2018, PaidLeave.PaidLeave2020>(state);
        }

        public static SalarySacrifice CreateSalarySacrifice(STPServiceState state)
        {
            return Create<SalarySacrifice, SalarySacrifice.SalarySacrifice2018, SalarySacrifice.SalarySacrifice2020>(state);
        }

        public static RemunerationIncomeTaxPayAsYouGoWithholding CreateRemunerationIncomeTaxPayAsYouGoWithholding(STPServiceState state)
        {
            return Create<RemunerationIncomeTaxPayAsYouGoWithholding, RemunerationIncomeTaxPayAsYouGoWithholding.RemunerationIncomeTaxPayAsYouGoWithholding2018, RemunerationIncomeTaxPayAsYouGoWithholding.RemunerationIncomeTaxPayAsYouGoWithholding2020>(state);
        }

        public static PayrollPeriod CreatePayrollPeriod(STPServiceState state)
        {
            return Create<PayrollPeriod, PayrollPeriod.PayrollPeriod2018, PayrollPeriod.PayrollPeriod2020>(state);
        }

        public static IndividualNonBusiness CreateIndividualNonBusiness(STPServiceState state)
        {
            return Create<IndividualNonBusiness, IndividualNonBusiness.IndividualNonBusiness2018, IndividualNonBusiness.IndividualNonBusiness2020>(state);
        }

        public static EmploymentTerminationPayment CreateEmploymentTerminationPayment(STPServiceState state)
        {
            return Create<EmploymentTerminationPayment, EmploymentTerminationPayment.EmploymentTerminationPayment2018, EmploymentTerminationPayment.EmploymentTerminationPayment2020>(state);
        }

        public static Allowance CreateAllowance(STPServiceState state)
        {
            return Create<Allowance, Allowance.Allowance2018, Allowance.Allowance2020>(state);
        }

        public static SuperannuationContribution CreateSuperannuationContribution(STPServiceState state)
        {
            return Create<SuperannuationContribution, SuperannuationContribution.SuperannuationContribution2018, SuperannuationContribution.SuperannuationContribution2020>(state);
        }

        public static LumpSumPaymentA CreateLumpSumPaymentA(STPServiceState state)
        {
            return Create<LumpSumPaymentA, LumpSumPaymentA.LumpSumPaymentA2018, LumpSumPaymentA.LumpSumPaymentA2020>(state);
        }

        public static FBTTaxable CreateFBTTaxable(STPServiceState state)
        {
            return Create<FBTTaxable, FBTTaxable.FBTTaxable2018, FBTTaxable.FBTTaxable2020>(state);
        }

        public static FBTExempt CreateFBTExempt(STPServiceState state)
        {
            return Create<FBTExempt, FBTExempt.FBTExempt2018, FBTExempt.FBTExempt2020>(state);
        }

        public static DeductionItem CreateDeductionItem(STPServiceState state)
        {
            return Create<DeductionItem, DeductionItem.DeductionItem2018, DeductionItem.DeductionItem2020>(state);
        }

        public static IncomeFringeBenefitsReportable CreateIncomeFringeBenefitsReportable(STPServiceState state)
        {
            return Create<IncomeFringeBenefitsReportable, IncomeFringeBenefitsReportable.IncomeFringeBenefitsReportable2018, IncomeFringeBenefitsReportable.IncomeFringeBenefitsReportable2020>(state);
        }

        /// <summary>
        /// Fixing the state up front means every part and procedure name taken from the returned
        /// transaction matches this version.
        /// </summary>
        public static STPTransaction CreateSTPTransaction(STPServiceState state)
        {
            return new STPTransaction(state);
        }

        /// <summary>
        /// Reads the configured version once, so a change to StpService after this call does not
        /// affect the returned transaction.
        /// </summary>
        public static STPTransaction CreateSTPTransaction()
        {
            return CreateSTPTransaction(StpServiceState);
        }
    }
}
