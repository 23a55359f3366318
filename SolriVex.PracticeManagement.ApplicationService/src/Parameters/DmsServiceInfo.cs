using System;

namespace SolriVex.PracticeManagement.ApplicationService.Parameters
{
    /// <summary>One DMS server of the DMS parameters: its mnemonic and service address.</summary>
    [Serializable]
    public class DmsServiceInfo
    {
        public string Mnemonic { get; set; }
        public string ServiceUrl { get; set; }
    }
}
