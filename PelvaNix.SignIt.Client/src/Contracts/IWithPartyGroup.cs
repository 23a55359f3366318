/*
 * Party-group stage: adding a party by object, by details or as a signer moves the chain to
 * IAddParty. AllowSignInSameSession stays on this stage.
 */
namespace PelvaNix.SignIt.Client.Contracts
{
    using System.Collections.Generic;
    using Enums;
    using Models;

    public interface IWithPartyGroup
    {
        IAddParty AddParty(Party party);

        IAddParty AddParty(string name, string email, PartyRole role, List<SignTagAnchor> signTagAnchors = null,
           string signingEmailTemplateId = null, string completedEmailTemplateId = null, string declinedEmailTemplateId = null);

        IAddParty AddSigner(string name, string email, List<SignTagAnchor> signTagAnchors = null);

        IWithPartyGroup AllowSignInSameSession();
    }
}
