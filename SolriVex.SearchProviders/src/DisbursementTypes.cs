/*
 * Holds fixed labels for three disbursement kinds, so every caller compares identical text.
 */
namespace SolriVex.SearchProviders
{
    public static class DisbursementTypes
    {
        #region DISBURSEMENT TYPES

        public const string NON_CASH = "Non-Cash";
        public const string CASH = "Cash";
        public const string ANTICIPATED = "Anticipated";

        #endregion
    }
}
