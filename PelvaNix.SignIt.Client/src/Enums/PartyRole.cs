namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// These are signing parties defined as per new EM party types apart from signer
    /// <remarks>
    /// There is no CC/CCNS option because they would also need a digital
    /// identity which makes no sense
    /// </remarks>
    /// </summary>
    public enum PartyRole
    {
        Signer,
        Bcc,       
        Neutral = 3,
        Approver,
        Witness,
        NotSet
    }
}
