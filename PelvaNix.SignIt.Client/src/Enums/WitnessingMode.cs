namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// Who may act as witness.
    /// </summary>
    public enum WitnessingMode
    {
        DocuSignAsWitness,
        AnyAsWitness,
        KnownWitness,
        PickUp,
        BookingIn,
        PresetWitnessParty
    }
}
