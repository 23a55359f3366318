using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Contracts
{
    /// <summary>
    /// Extra options available after the base request is set up, together with fee lookup.
    /// </summary>
    public interface IExtendedCreateRequest : IExecute, IFee
    {
        /// <summary>
        /// The argument is stored as the login-required flag, so its default of false lets anyone
        /// view the status.
        /// </summary>
        IExtendedCreateRequest AllowAnonymousToViewStatus(bool isRequiredLoginToViewStatus = false);

        IExtendedCreateRequest AddEmailContent(EmailContentType contentType, string content);

        IExtendedCreateRequest SetPropertyAddress(string propertyAddress);

        IExtendedCreateRequest ShowRequestSignaturesStep(bool show);

        IExtendedCreateRequest ApplyBranding(int brandId);
    }
}
