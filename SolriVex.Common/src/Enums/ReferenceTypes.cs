namespace SolriVex.Common.Enums
{
    /// <summary>
    /// What a new client enquiry's referral source refers to.
    /// </summary>
    public enum ReferenceTypes
    {
        [Code("X")]
        Entity,

        [Code("I")]
        Resource,

        /// <summary>
        /// A referral code: a parameter of type "RC".
        /// </summary>
        [Code("C")]
        Code
    }
}
