namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// Values run in declaration order, so Unknown sits at 6 between Exchange and Text. Insert new
    /// members only at the end so existing values stay the same.
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// Sign
        /// </summary>
        Sign,

        /// <summary>
        /// Initial
        /// </summary>
        Initial,

        /// <summary>
        /// Name
        /// </summary>
        Name,

        /// <summary>
        /// Date Signed
        /// </summary>
        DateSigned,

        /// <summary>
        /// Approve
        /// </summary>
        Approve,

        /// <summary>
        /// Exchange
        /// </summary>
        Exchange,

        Unknown,

        /// <summary>
        /// Text
        /// </summary>
        Text,

        /// <summary>
        /// Radio
        /// </summary>
        Radio,

        /// <summary>
        /// Checkbox
        /// </summary>
        Checkbox,

        /// <summary>
        /// List
        /// </summary>
        List,

        /// <summary>
        /// Date Field
        /// </summary>
        DateField,
    }
}
