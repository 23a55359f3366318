/*
 * First template stage: set a file name to reach ILocation, or choose a location straight away.
 */
namespace PelvaNix.SignIt.Client.Contracts.Template
{
    using Requests;
    using Responses;
    public interface INameOrLocation
    {
        ILocation SetFileName(string fileName);
        IOptionsOrAddTemplate SetHttpLocation(string url);
        IOptionsOrAddTemplate SetLocalLocation(string path);
        IOptionsOrAddTemplate SetS3Location(string bucket, string key);
    }
}
