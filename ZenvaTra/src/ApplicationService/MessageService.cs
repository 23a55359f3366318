/*
 * Sends email through `SmtpClient` and reports the outcome as a string: empty on success,
 * otherwise HTML from `HtmlTemplates.GetErrorDialog`. The SMTP host, port, SSL and credentials are
 * read from configuration, and each is applied only when present or parsable. In debug mode all
 * recipients are redirected to test addresses before sending. `StripOutlookAddressPrefix`
 * separately turns a run of prefixed directory names into a semicolon-separated list.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using SolriVex.Web.Config;

namespace ZenvaTra.ApplicationService
{
    /// <summary>
    /// Performs message related actions
    /// </summary>
    public class MessageService
    {
        /// <summary>
        /// Used as the split delimiter in `StripOutlookAddressPrefix`.
        /// </summary>
        private static string outlookAddressPrefix = "/o=SolriVex/ou=SolriVex/cn=Recipients/cn=";

        internal static string StripOutlookAddressPrefix(string fullAddress)
        {
            string ret = string.Empty;
            if (string.IsNullOrEmpty(fullAddress)) return ret;
            string[] stripper = new string[] { outlookAddressPrefix };
            // This splits on the prefix and drops empty pieces. With P standing for the prefix,
            // "PaPb" yields ["a", "b"], which are joined as "a;b". At most 1000 pieces are
            // produced.
            var addressParts = fullAddress.Split(stripper, 1000, StringSplitOptions.RemoveEmptyEntries);
            ret = string.Join(";", addressParts);
            return ret;
        }

        internal static string SendMessage(string from, string to, string cc, string bcc, string subject, string body, List<string> attachments)
        {
            string ret = string.Empty;
            SmtpClient smtp = null;
            MailMessage m = null;
            try
            {
                // If all three recipient lists lack a value, an error dialog is returned and the
                // SMTP client is never created.
                if (!Parse.IsValue(to) && !Parse.IsValue(cc) && !Parse.IsValue(bcc))
                {
                    ret = HtmlTemplates.GetErrorDialog("Message cannot be sent as no recipients were provided.");
                    return ret;
                }
                // In debug mode, cc and bcc always go to the test email address. `to` is rewritten
                // based on whether it contains the SMS gateway.
                if (Config.IsDebugMode)
                {
                    // in debug mode, so everything gets sent to the test email address
                    // if the recipient is an SMS gateway address, send to the test mobile number instead
                    cc = Config.TestEmail;
                    bcc = Config.TestEmail; // testing
                    if (to.Contains(StateHelper.SMSGateway))
                        to = Config.TestMobile + StateHelper.SMSGateway;
                    else
                        to = Config.TestEmail;
                }
                smtp = new SmtpClient();
                // If no mail server is configured, the host is left at the `SmtpClient` default.
                if (!string.IsNullOrWhiteSpace(Config.MailServer))
                {
                    smtp.Host = Config.MailServer;
                }
                Int32 port;
                if (Int32.TryParse(Config.GetAppSetting("MailPort"), out port))
                {
                    smtp.Port = port;
                }
                Boolean ssl;
                if (Boolean.TryParse(Config.GetAppSetting("MailSsl"), out ssl))
                {
                    smtp.EnableSsl = ssl;
                }
                string username = Config.GetAppSetting("MailUserName");
                string password = Config.GetAppSetting("MailPassword");
                // Credentials are set when either the user name or the password is present.
                if (!string.IsNullOrWhiteSpace(username) || !string.IsNullOrWhiteSpace(password))
                {
                    smtp.Credentials = new System.Net.NetworkCredential(username, password);
                }
                m = new MailMessage {
                    From = new MailAddress(from)
                };
                // semicolon separated list of addresses must be converted to commas for the MailMessage method
                to = to.Replace(';', ',');
                cc = cc.Replace(';', ',');
                bcc = bcc.Replace(';', ',');
                // Trailing commas are removed so an input like "a@x;b@x;" becomes "a@x,b@x". The
                // comma-separated string is then added to the collection in one call.
                to = to.TrimEnd(','); cc = cc.TrimEnd(','); bcc = bcc.TrimEnd(',');
                // An empty list is skipped, since adding an empty address string would throw.
                if (to.Length > 0) m.To.Add(to);
                if (cc.Length > 0) m.CC.Add(cc);
                if (bcc.Length > 0) m.Bcc.Add(bcc);
                m.Subject = subject;
                m.Body = body;
                // Each entry is a file path that is opened as an attachment. A missing file
                // throws, and the exception is reported through the catch below.
                foreach (string fullFilename in attachments) {
                    Attachment a = new Attachment(fullFilename);
                    m.Attachments.Add(a);
                }
                smtp.Send(m);
            }
            catch (Exception e) {
                // Send and setup failures are returned as an error dialog instead of being
                // rethrown.
                ret = HtmlTemplates.GetErrorDialog(e);
            }
            finally {
                // Errors during disposal are swallowed so they cannot replace the result already
                // set.
                try {
                    if (smtp != null) {
                        smtp.Dispose();
                        smtp = null;
                    }
                    if (m != null) {
                        m.Dispose();
                        m = null;
                    }
                }
                catch (Exception) { }
            }
            return ret;
        }
    }
}
