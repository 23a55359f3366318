/*
 * Holds the MessageXchange API settings as one extensible parameter record, with its defaults
 * given by the three overridden DefaultPar properties. The address and product id come from the
 * first row of ParamDS.Parameters, as do the encrypted project key, data store key and user id.
 * The internal properties decrypt those values, and PasswordEncrypted, with _crypt on every read,
 * since nothing is cached. The two hour settings become TimeSpans with defaults of 72 and 24
 * hours.
 */
using System;
using System.Xml.Serialization;

using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface
{
    [Serializable]
    public class MXCParameters : ExtensibleParameter
    {
        private readonly Cryptography _crypt = new Cryptography();

        protected override string DefaultParType { get; } = "PPO";
        protected override string DefaultParCode { get; } = "MXCAPI";
        protected override string DefaultParDescription {get; } = "MessageXchange API Parameters";

        /// <summary>
        /// Every row-backed property indexes Parameters[0], so reading any of them needs the
        /// parameter data set to hold at least one row.
        /// </summary>
        [XmlIgnore]
        public string APIAddress => ParamDS.Parameters[0].par_details_1;
        [XmlIgnore]
        internal string ProjectKey => _crypt.DecryptWithFixedSymmetricKey(ParamDS.Parameters[0].par_details_2);
        [XmlIgnore]
        internal string DataStoreKey => _crypt.DecryptWithFixedSymmetricKey(ParamDS.Parameters[0].par_details_3);
        [XmlIgnore]
        internal string UserId => _crypt.DecryptWithFixedSymmetricKey(ParamDS.Parameters[0].par_details_4);
        [XmlIgnore]
        internal string Password => _crypt.DecryptWithFixedSymmetricKey(PasswordEncrypted);
        [XmlIgnore]
        public string ProductId => ParamDS.Parameters[0].Par_Acct1;
        /// <summary>
        /// The properties ending in E return the stored encrypted text unchanged, while the
        /// internal counterparts above return it decrypted.
        /// </summary>
        [XmlIgnore]
        public string UserIdE => ParamDS.Parameters[0].par_details_4;
        [XmlIgnore]
        public string ProjectKeyE => ParamDS.Parameters[0].par_details_2;
        [XmlIgnore]
        public string DataStoreKeyE => ParamDS.Parameters[0].par_details_3;

        public string PasswordEncrypted { get; set; }
        public string ATOResponseOverdueHours { get; set; }
        public string SendingDelayedHours { get; set; }
        public string StpService { get; set; } = STPFactory.PAYEVNT2018;

        public TimeSpan ATOResponseOverdueTime()
        {
            // 72 stays only when the setting is blank. "48" gives 48 hours. A non-blank value that
            // fails to parse makes TryParse set hours to 0, which gives TimeSpan.Zero.
            int hours = 72;
            if ( !String.IsNullOrWhiteSpace(ATOResponseOverdueHours))
                Int32.TryParse(ATOResponseOverdueHours, out hours);

            return new TimeSpan(hours, 0, 0);
        }

        public TimeSpan SendingDelayedTime()
        {
            // Same rule with a 24 hour default: blank gives 24 hours, "6" gives 6 hours, and
            // unparsable text gives zero.
            int hours = 24;
            if (!String.IsNullOrWhiteSpace(SendingDelayedHours))
                Int32.TryParse(SendingDelayedHours, out hours);

            return new TimeSpan(hours, 0, 0);
        }
    }
}
