/*
 * Exposes session-tracking settings stored in the extensible parameter record of type "00" and
 * code "SESSIONS". Each property reads and writes a field of the first row of ParamDS.Parameters,
 * so that row must exist before any of them is used. The date is kept in Par_Date, the version in
 * par_details_1 and the continue setting in par_details_2.
 */
using System;
using System.Xml.Serialization;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    [Serializable]
    public class SessionTrackingParameters : ExtensibleParameter
    {
        /// <summary>
        /// Kept out of XML serialization, since the value is read from and written to the parameter
        /// row.
        /// </summary>
        [XmlIgnore]
        public DateTime EarliestAllowedSession
        {
            get
            {
                return ParamDS.Parameters[0].Par_Date;
            }
            set
            {
                ParamDS.Parameters[0].Par_Date = value;
            }
        }

        [XmlIgnore]
        public string AppServiceVersion
        {
            get
            {
                return ParamDS.Parameters[0].par_details_1;
            }
            set
            {
                ParamDS.Parameters[0].par_details_1 = value;
            }
        }

        [XmlIgnore]
        public string SessionAllowedToContinue
        {
            get
            {
                return ParamDS.Parameters[0].par_details_2;
            }
            set
            {
                ParamDS.Parameters[0].par_details_2 = value;
            }
        }

        protected override string DefaultParType { get; } = "00";
        protected override string DefaultParCode { get; } = "SESSIONS";
        protected override string DefaultParDescription { get; } = "Session Tracking";
    }
}
