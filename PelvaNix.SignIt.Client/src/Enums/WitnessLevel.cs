namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// Whether witnessing applies to a whole party group or to each party.
    /// </summary>
    public enum WitnessLevel
    {
        PartyGroupLevel,
        PartyLevel,
        /// <summary>
        /// The witness kept on the party group (KnownWitnessDetails): the same level as PartyGroupLevel.
        /// </summary>
        DocumentLevel = PartyGroupLevel
    }
}
