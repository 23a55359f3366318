namespace PelvaNix.SignIt.Client.Contracts
{
    using Models;
    using Enums;

    /// <summary>
    /// Stage for chaining tags onto the party just added.
    /// </summary>
    public interface IWithAnchorTag : IBaseCreateRequest, IExecute, IAddParty, IWithPartyGroup
    {
        /// <summary>
        /// Takes a fully built anchor, for options the shorter overloads do not expose.
        /// </summary>
        IWithAnchorTag WithTag(SignTagAnchor signTagAnchor);
        /// <param name="anchorString"></param>
        /// <param name="tagType"></param>
        /// <param name="anchorIgnoreIfNotPresent">If false, will show an error if anchor tag isn't found in the document. If true, the tag will be ignored. If tag does not exist will create in 0, 0.</param>
        /// <returns></returns>
        IWithAnchorTag WithTag(string anchorString, TagType tagType, bool anchorIgnoreIfNotPresent);
        /// <param name="anchorString"></param>
        /// <param name="anchorIgnoreIfNotPresent">If false, will show an error if anchor tag isn't found in the document. If true, the tag will be ignored.</param>
        /// <returns></returns>
        IWithAnchorTag WithSignTag(string anchorString, bool anchorIgnoreIfNotPresent);
    }
}
