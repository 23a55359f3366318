// Stand-in for iText 7's licence-key package (not served). Licence checks stay in force: this refuses every key.
using System;
using System.IO;

namespace iText.License
{
    public static class LicenseKey
    {
        public static void LoadLicenseFile(Stream licenseIs)
        {
            throw new InvalidOperationException("Licence key refused: the iText stand-in accepts no key.");
        }
    }
}
