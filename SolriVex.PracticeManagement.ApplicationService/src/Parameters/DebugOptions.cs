using System;

namespace SolriVex.PracticeManagement.ApplicationService.Parameters
{
    /// <summary>Settings for diagnosing the service, kept in parameter 00-DEBUG.</summary>
    [Serializable]
    public class DebugOptions : ExtensibleParameter
    {
        /// <summary>When set, whether the DMS client disposes of HTTP responses (HttpResponseTaskExtensions.ContinueWithDisposeEnabled).</summary>
        public bool? DmsHttpResponseDisposeOverride { get; set; }

        protected override string DefaultParType { get; } = "00";
        protected override string DefaultParCode { get; } = "DEBUG";
        protected override string DefaultParDescription { get; } = "Debug Options";
    }
}
