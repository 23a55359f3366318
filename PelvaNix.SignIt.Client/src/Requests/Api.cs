/*
 * Exposes static ways to build a BaseCreateRequest bound to a host string. The three obsolete
 * shortcuts each pass one of the fixed addresses below to From, so every path ends in the same
 * constructor call.
 */
using System;

namespace PelvaNix.SignIt.Client.Requests
{
    public static class Api
    {
        private const string TestWebsiteServerAddress = "https://testsearch.signing.example";
        private const string StageWebsiteServerAddress = "https://stagesearch.signing.example";
        private const string ProductionWebsiteServerAddress = "https://search.signing.example";

        [Obsolete("FromTest() is deprecated, use From() instead, specifying the url of the target environment as parameter")]
        public static BaseCreateRequest FromTest()
        {
            return From(TestWebsiteServerAddress);
        }

        [Obsolete("FromStage() is deprecated, use From() instead, specifying the url of the target environment as parameter")]
        public static BaseCreateRequest FromStage()
        {
            return From(StageWebsiteServerAddress);
        }

        [Obsolete("FromProduction() is deprecated, use From() instead, specifying the url of the target environment as parameter")]
        public static BaseCreateRequest FromProduction()
        {
            return From(ProductionWebsiteServerAddress);
        }

        /// <summary>
        /// Passes host straight to the BaseCreateRequest constructor with no check here, so this
        /// method does not reject a null or empty host.
        /// </summary>
        public static BaseCreateRequest From(string host)
        {
            return new BaseCreateRequest(host);
        }
    }
}
