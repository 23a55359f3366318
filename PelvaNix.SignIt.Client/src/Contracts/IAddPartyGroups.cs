/*
 * Stage that adds a list of party groups; it stays executable afterwards.
 */
namespace PelvaNix.SignIt.Client.Contracts
{
    using System.Collections.Generic;
    using Models;

    public interface IAddPartyGroups : IBaseCreateRequest, IExecute
    {
        IAddPartyGroups AddPartyGroups(List<PartyGroup> partyGroups);
    }
}
