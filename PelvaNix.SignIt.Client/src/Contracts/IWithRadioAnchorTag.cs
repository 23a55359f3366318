/*
 * Radio-tag stage; IsRequired defaults to true and returns to IWithAnchorTag.
 */
namespace PelvaNix.SignIt.Client.Contracts
{
    public interface IWithRadioAnchorTag : IWithAnchorTag, IBaseCreateRequest, IExecute, IAddParty, IWithPartyGroup
    {
        IWithAnchorTag IsRequired(bool required = true);
    }
}
