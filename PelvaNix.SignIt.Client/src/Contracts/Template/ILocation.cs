/*
 * Stage after naming a template: choose an HTTP, local or S3 location, then options or upload.
 */
namespace PelvaNix.SignIt.Client.Contracts.Template
{
    using Requests;
    using Responses;
    public interface ILocation
    {
        IOptionsOrAddTemplate SetHttpLocation(string url);
        IOptionsOrAddTemplate SetLocalLocation(string path);
        IOptionsOrAddTemplate SetS3Location(string bucket, string key);
    }
}
