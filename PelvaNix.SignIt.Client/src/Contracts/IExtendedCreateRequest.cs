using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Contracts
{
    /// <summary>
    /// Extra options available after the base request is set up, together with fee lookup.
    /// </summary>
    public interface IExtendedCreateRequest : IExecute, IFee
    {
        /// <summary>
        /// The parameter name and its default of true both point the same way, so check which
        /// meaning the service applies.
        /// </summary>
        IExtendedCreateRequest AllowAnonymousToViewStatus(bool isRequiredLoginToViewStatus = true);

        IExtendedCreateRequest AddEmailContent(EmailContentType contentType, string content);

        IExtendedCreateRequest SetPropertyAddress(string propertyAddress);

        IExtendedCreateRequest ShowRequestSignaturesStep(bool show);

        IExtendedCreateRequest ApplyBranding(int brandId);
    }
}
