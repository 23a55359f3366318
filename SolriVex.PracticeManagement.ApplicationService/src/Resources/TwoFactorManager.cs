/*
 * Sets up and checks time-based one-time passwords for resource records. The constructor reads the
 * 2FA parameter to report whether the feature exists and is enabled and to supply the setup email
 * text, then reads the ORG parameter for the QR code label and the verification window. Create
 * makes a secret, renders it as a QR code image and stores it encrypted, Delete clears it, and
 * Verify decrypts it and checks a code. Create and Verify build the provider the same way. An
 * empty stored secret means the resource has no 2FA.
 */
using System;
using System.Text.RegularExpressions;
using SolriVex.Common;
using SolriVex.Protect;
using SolriVex.SqlLibrary.SqlClient;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using TwoFactorAuthNet;

namespace SolriVex.PracticeManagement.ApplicationService.Resources
{
    public class TwoFactorManager : MarshalByRefObject
    {
        const string DefaultBody = "<body><img src=\"cid:2FA_QR.PNG\"><p>Key: 2FA_SECRET</p></body>";

        const string DefaultSubject = "SolriVex: Setup Two Factor Authentication";

        readonly ResourcesManager ResourcesManager = new ResourcesManager();

        readonly ProtectLibrary ProtectLibrary = new ProtectLibrary(ProtectLibrary.Store.SolriVex);
        readonly ParametersDataSet.ParametersRow System;
        readonly int Discrepancy;

        public readonly bool Exists;
        public readonly bool Enabled;

        public readonly string EmailBody;
        public readonly string EmailSubject;

        /// <summary>
        /// Exists needs at least one 2FA row, and Enabled also needs that row's flag to be "Y". The
        /// body and subject fall back to the defaults when the row is missing or the field is
        /// empty.
        /// </summary>
        public TwoFactorManager()
        {
            var parametersManager = new ParametersManager();
            var parameters = parametersManager.SearchByParTypeAndCode("00", "2FA");
            Exists = parameters != null && parameters.Parameters.Rows.Count > 0;
            Enabled = Exists && parameters.Parameters[0].Par_Flag == "Y";
            EmailBody = Exists && !string.IsNullOrEmpty( parameters.Parameters[0].par_details7) ? parameters.Parameters[0].par_details7 : TwoFactorManager.DefaultBody;
            EmailSubject = Exists && !string.IsNullOrEmpty(parameters.Parameters[0].par_details_1) ? parameters.Parameters[0].par_details_1 : TwoFactorManager.DefaultSubject;

            //load system parameter and base the 2FA discrepancy on it
            System = parametersManager.SearchByParTypeAndCode("00", "ORG").Parameters[0];
            // The ORG row's first entry is read without a check, so it must be present. Flag "N"
            // gives 3 periods of tolerance and any other value gives 5, which is passed to
            // VerifyCode.
            Discrepancy = System.Par_Flag == "N" ? 3 : 5;         
        }

        /// <summary>
        /// The issuer carries the resource number. The 6-digit, 30-second, SHA1 settings are used
        /// both when the QR code is made and when codes are verified, so a change affects existing
        /// secrets.
        /// </summary>
        TwoFactorAuth GetProvider(string re_res_no)
        {
            return new TwoFactorAuth(
                issuer: string.Concat("SolriVex ", re_res_no),
                digits: 6,
                period: 30,          
                algorithm: Algorithm.SHA1
            );
        }

        public void Create(int re_id, string actUser, out string secret, out byte[] qrCodeImage)
        {
            //get resource record and provider
            var ds = ResourcesManager.GetResourcesRecord(re_id);
            TwoFactorAuth provider = GetProvider(ds.Resources[0].re_res_no);

            //create secret and qr code
            secret = provider.CreateSecret(160);
            // The secret comes from 160 bits. It goes back to the caller in plain form, while
            // Update saves only its encrypted form.
            qrCodeImage = GetQrCodeImage (provider, secret);

            //update secret to db
            Update(ds, secret, actUser);
        }

        public void Delete(int re_id, string actUser)
        {
            //get resource record
            var ds = ResourcesManager.GetResourcesRecord(re_id);

            //update secret to db
            Update(ds, string.Empty, actUser);
        }

        byte[] GetQrCodeImage(TwoFactorAuth provider, string secret, int width=300)
        {
            //create qr code data uri
            string licNo = string.Concat(this.System.Par_Descript, " ", SolriVexDbTypeCode.GetDbTypeName(this.System.Par_Flag) ); 
            // The label joins the ORG description with the database type name derived from the ORG
            // flag, and it is passed with the secret into the QR code.
            string dataUri = provider.GetQrCodeImageAsDataUri(licNo, secret, width);

            //get the raw bytes
            string encoded = Regex.Match(dataUri, "data:image/(?<type>.+?),(?<data>.+)").Groups["data"].Value;
            // For a URI like data:image/png;base64,AAAA, the lazy type group stops at the first
            // comma, so the data group holds only the base64 payload decoded here.
            return Convert.FromBase64String(encoded);
        }

        void Update(ResourcesDataSet ds, string secret, string actUser)
        {
            // An empty secret is stored as an empty string, which Verify and
            // Is2faEnabledForResource treat as no 2FA. Otherwise only the encrypted form is kept.
            ds.Resources[0].re_2fa_secret = string.IsNullOrEmpty(secret) ? string.Empty : ProtectLibrary.Encrypt(secret);
            ds.Resources[0].re_act_usr = actUser;
            ResourcesManager.UpdateResources(ds);
        }

        public bool Verify(int re_id, string code)
        {
            var ds = ResourcesManager.GetResourcesRecord(re_id);
            return Verify(ds, code);
        }

        public bool Verify(string re_res_no, string code)
        {
            var ds = ResourcesManager.SearchByResourceNo(re_res_no, SearchResourcesByResourceNoRequestType.ReturnResourceRecord);
            return Verify(ds, code);
        }

        /// <summary>
        /// This returns false when no record matches or no secret is stored, so an unknown resource
        /// fails the check instead of raising an error.
        /// </summary>
        bool Verify(ResourcesDataSet ds, string code)
        {
            //return false if 2fa secret does not exist
            if (ds.Resources.Count < 1 || string.IsNullOrEmpty(ds.Resources[0].re_2fa_secret)) { return false; }

            string secret = ProtectLibrary.Decrypt(ds.Resources[0].re_2fa_secret, null);
            var provider = GetProvider(ds.Resources[0].re_res_no);
            return provider.VerifyCode(secret, code, Discrepancy);
        }

        /// <summary>
        /// This reports only whether a secret is stored and does not consult the Enabled parameter.
        /// </summary>
        public bool Is2faEnabledForResource(string re_res_no)
        {
            var ds = ResourcesManager.SearchByResourceNo(re_res_no, SearchResourcesByResourceNoRequestType.ReturnResourceRecord);
            if (ds.Resources.Count < 1 || string.IsNullOrEmpty(ds.Resources[0].re_2fa_secret))
            {
                return false;
            }
            return true;
        }

    }
}
