using System;
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Models
{
    /// <summary>
    /// A named group of parties. PartiesType is the group name that lookups by name match on.
    /// </summary>
    public class PartyGroup
    {
        public PartyGroup()
        {
            // Parties starts empty so items can be added without a null check. GroupRepresentative
            // starts null.
            Parties = new List<Party>();
        }
        public List<Party> Parties { get; set; }
        public Party GroupRepresentative { get; set; }

        [Obsolete("This field is now obsolete. Use Party Role neutral instead")]
        public Party KnownWitnessDetails { get; set; }
        public string PartiesType { get; set; }

        [Obsolete("This property will be removed in a future version")]
        public WitnessingMode WitnessingMode { get; set; }

        /// <summary>
        /// The required signer count in the current party group. Used to determine whether agents (or bots) must forgo signing in the document and leaving the count of required signers unchanged.
        /// </summary>
        /// <example>0</example>
        public int? MinRequiredSigners { get; set; }

    }
}
