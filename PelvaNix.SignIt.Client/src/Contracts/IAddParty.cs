/*
 * Party stage of the document chain. Each method returns IAddParty for chaining tags and access
 * codes. Through its base interfaces, a chain can add further parties or party groups, or execute.
 */
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Contracts
{
    public interface IAddParty : IBaseCreateRequest, IExecute, IWithPartyGroup
    {
        IAddParty RequiresCode(string accessCode);

        IAddParty WithAnchorTags(List<SignTagAnchor> signTagAnchors);


        IAddParty WithTag(SignTagAnchor signTagAnchor);

        IAddParty WithTag(string anchorString, TagType tagType, bool anchorIgnoreIfNotPresent);

        IAddParty WithSignTag(string anchorString, bool anchorIgnoreIfNotPresent);

        IAddParty Then();
    }
}
