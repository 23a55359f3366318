/*
 * Tags an Outlook mail item with two hidden custom text properties, a folio number and an
 * application service name, and removes that tag again. AddUserProperty and DeleteUserProperty
 * both look up the two properties by name and then apply the same service-name rules. Whenever a
 * write goes ahead, both properties are deleted and re-added together, so they stay a pair. Each
 * method saves the mail only when it changes it, logs any exception rather than throwing it, and
 * releases the COM wrappers it obtained.
 */
using Microsoft.Office.Interop.Outlook;
using SolriVex.LogProvider;
using NLog;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    public class EmailUserProperty
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Property names as Outlook shows them in the item's user-defined fields; both are created
        /// as olText.
        /// </summary>
        private const string PropNmFolio = "LM Folio No";
        private const string PropNmAppService = "LM Application Service";
        /// <summary>
        /// Case-sensitive substring checked in both the new and the stored service name to tell
        /// production tags apart.
        /// </summary>
        private const string Production = "Production";

        /// <summary>
        /// Writes folio and service name unless the mail already carries a production tag and the
        /// new service is not production, in which case the existing tag is left alone.
        /// </summary>
        public static void AddUserProperty(Microsoft.Office.Interop.Outlook.MailItem mail, int folioNo, string appServiceName)
        {
            if (mail == null || folioNo == 0)
            {
                return;
            }

            // Stored as decimal text, for example 1234 becomes "1234", which is the form
            // DeleteUserProperty compares against.
            string matterId = Convert.ToString(folioNo);

            Microsoft.Office.Interop.Outlook.UserProperties userProperties = null;
            Microsoft.Office.Interop.Outlook.UserProperty userPropertyFolio = null;
            Microsoft.Office.Interop.Outlook.UserProperty userPropertyAppService = null;
            var removeAllProperties = false;

            try
            {
                userProperties = mail.UserProperties;

                // look for property; retrieve if already exists
                userPropertyAppService = userProperties.Find(PropNmAppService, Type.Missing);
                userPropertyFolio = userProperties.Find(PropNmFolio, Type.Missing);
                // With no stored service name there is nothing to protect, so the pair is
                // rewritten even if a stray folio property exists.
                if (userPropertyAppService == null)
                {
                    removeAllProperties = true;
                }

                // New Production Service should remove all the user property, if null then add it
                if (!removeAllProperties && appServiceName.IndexOf(Production) >= 0)
                {
                    removeAllProperties = true;
                }

                // New and existing Service Name != Production should remove all the property
                if (!removeAllProperties && !appServiceName.Contains(Production) && !userPropertyAppService.Value.ToString().Contains(Production))
                {
                    removeAllProperties = true;
                }

                // Example: stored "Production" with new "Test" leaves the flag false and nothing
                // is saved, while stored "Test" with new "Test" rewrites both.
                if (removeAllProperties)
                {
                    // remove previous property if it exists
                    if (userPropertyAppService != null)
                    {
                        userPropertyAppService.Delete();
                    }

                    if (userPropertyFolio != null)
                    {
                        userPropertyFolio.Delete();
                    }

                    // Adding only after deleting keeps a single property of each name on the item.
                    userPropertyAppService = userProperties.Add(PropNmAppService, OlUserPropertyType.olText);
                    SuppressUserPropertyPrinting(userPropertyAppService);

                    userPropertyFolio = userProperties.Add(PropNmFolio, OlUserPropertyType.olText);
                    SuppressUserPropertyPrinting(userPropertyFolio);
                    // Values are assigned after print suppression, so the flag change and the
                    // values go out in the same Save.
                    userPropertyFolio.Value = matterId;
                    userPropertyAppService.Value = appServiceName;

                    mail.Save();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including a null appServiceName reaching IndexOf, ends up here and
                // is only logged.
                LMLogger.WriteErrorLog(ex, @"Error writing Outlook Custom Property", _logger, nameof(AddUserProperty));
            }
            finally
            {
                // Only COM wrappers are released, which keeps the cleanup harmless when a test
                // double is passed in.
                if (userPropertyFolio != null && Marshal.IsComObject(userPropertyFolio))
                {
                    Marshal.ReleaseComObject(userPropertyFolio);
                }

                if (userPropertyAppService != null && Marshal.IsComObject(userPropertyAppService))
                {
                    Marshal.ReleaseComObject(userPropertyAppService);
                }

                if (userProperties != null && Marshal.IsComObject(userProperties))
                {
                    Marshal.ReleaseComObject(userProperties);
                }
            }
        }

        /// <summary>
        /// Removes the tag using the same service-name rules as AddUserProperty, but it spares a
        /// tag that belongs to a different folio.
        /// </summary>
        public static void DeleteUserProperty(Microsoft.Office.Interop.Outlook.MailItem mail, int folioNo, string appServiceName)
        {
            if (mail == null)
            {
                return;
            }

            Microsoft.Office.Interop.Outlook.UserProperties userProperties = null;
            Microsoft.Office.Interop.Outlook.UserProperty userPropertyFolio = null;
            Microsoft.Office.Interop.Outlook.UserProperty userPropertyAppService = null;
            var removeAllProperties = false;

            try
            {
                userProperties = mail.UserProperties;

                // look for property; retrieve if already exists
                userPropertyAppService = userProperties.Find(PropNmAppService, Type.Missing);
                userPropertyFolio = userProperties.Find(PropNmFolio, Type.Missing);
                if (userPropertyAppService == null)
                {
                    removeAllProperties = true;
                }

                // New Production Service should remove all the user property, if null then add it
                if (!removeAllProperties && appServiceName.IndexOf(Production) >= 0)
                {
                    removeAllProperties = true;
                }

                // New and existing Service Name != Production should remove all the property
                if (!removeAllProperties && !appServiceName.Contains(Production) && !userPropertyAppService.Value.ToString().Contains(Production))
                {
                    removeAllProperties = true;
                }

                // A stored Folio No different from the new one keeps the property
                if (removeAllProperties && userPropertyFolio != null && !string.Equals(userPropertyFolio.Value.ToString(), Convert.ToString(folioNo), StringComparison.OrdinalIgnoreCase))
                {
                    removeAllProperties = false;
                }

                // New Folio No equals to 0 should remove all the property
                if (folioNo == 0)
                {
                    removeAllProperties = true;
                }

                // Example: stored folio "55" with folioNo 77 keeps the tag, while folioNo 0 wipes
                // it whatever folio is stored.
                if (removeAllProperties)
                {
                    if (userPropertyAppService != null)
                    {
                        userPropertyAppService.Delete();
                    }

                    if (userPropertyFolio != null)
                    {
                        userPropertyFolio.Delete();
                    }

                    // Saved only after a deletion, so untouched items are not marked modified.
                    mail.Save();
                }
            }
            catch (System.Exception ex)
            {
                LMLogger.WriteErrorLog(ex, @"Error deleting Outlook Custom Property", _logger, nameof(DeleteUserProperty));
            }
            finally
            {
                if (userPropertyFolio != null && Marshal.IsComObject(userPropertyFolio))
                {
                    Marshal.ReleaseComObject(userPropertyFolio);
                }

                if (userPropertyAppService != null && Marshal.IsComObject(userPropertyAppService))
                {
                    Marshal.ReleaseComObject(userPropertyAppService);
                }
                if (userProperties != null && Marshal.IsComObject(userProperties))
                {
                    Marshal.ReleaseComObject(userProperties);
                }
            }
        }

        /// <summary>
        /// Clears one bit of the property's print flags so the field is left out when the mail is
        /// printed; it works through IDispatch by dispatch id because the interop interface does
        /// not expose that member.
        /// </summary>
        private static void SuppressUserPropertyPrinting(Microsoft.Office.Interop.Outlook.UserProperty userProperty)
        {
            try
            {
                var dispidPrintable = 0x0000006B;
                var printFlagsOff = 0x00000004;

                // The bracketed DispID form lets InvokeMember address the member by its dispatch
                // id instead of by a name.
                var printFlagsPropName = string.Format(@"[DispID={0}]", dispidPrintable);

                if (userProperty == null)
                {
                    return;
                }

                var propObject = userProperty.GetType();
                // The getter result is turned into text and parsed, so any numeric type the COM
                // call returns can be handled.
                var previousValue = long.Parse(propObject.InvokeMember(printFlagsPropName, BindingFlags.GetProperty, null, userProperty, null).ToString());
                // Example: flags 5 with the mask 4 gives 5 & ~4 = 1, while any other bits stay as
                // they were.
                previousValue &= ~printFlagsOff;
                propObject.InvokeMember(printFlagsPropName, BindingFlags.SetProperty, null, userProperty, new object[] { previousValue });
            }
            catch
            {
                // when properties are from a non Unicode Exchange server online mode, above code fails, so making the formating call silent
            }
        }
    }
}
