using System;

namespace SolriVex.Service.Models
{
    /// <summary>
    /// A matter as the client web access lists it.
    /// </summary>
    public class CwaMatter
    {
        public int MatterNo { get; set; }
        public string ClientNo { get; set; }
        public string MatterDescription { get; set; }
        public string Lawyer { get; set; }
        public string Stage { get; set; }
        public DateTime? LastActivity { get; set; }
    }
}
