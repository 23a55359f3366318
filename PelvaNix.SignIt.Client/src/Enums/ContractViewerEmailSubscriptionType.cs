namespace PelvaNix.SignIt.Client.Enums
{
    /// <summary>
    /// Chooses how many status emails a contract viewer receives.
    /// </summary>
    public enum ContractViewerEmailSubscriptionType
    {
        Default, // Subject will be either completed / declined
        AllSignerEvents // There will be notifications whenever a party is completed/declined  allowing viewer to know who exactly completed / declined
    }
}
