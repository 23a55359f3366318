/*
 * Carries out the three task context-menu commands over an Outlook Selection, one item at a time
 * through a 1-based loop. Each item is wrapped in TaskItemWrapper, whose flags decide whether the
 * item is acted on. The three commands open its linked file through AddInHelper, action BringUpID
 * through a SolriVexInstance, or delete it from Outlook and, through a ClientInstance, remotely.
 * Failures are reported through Common.Globals, and because each catch surrounds the whole loop,
 * the first failure ends processing of the remaining items.
 */
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    using Common;
    using Classes;
    using NLog;
    using System;

    public class TaskItemContextMenu
    {
        /// <summary>
        /// Logs progress of the remote calls at debug level.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Opens the linked file for each SolriVex task that has both a file indicator and a file
        /// number. Tasks missing either value are skipped.
        /// </summary>
        public static void ConnectToFile(Microsoft.Office.Interop.Outlook.Selection selection)
        {
            try
            {
                for (int j = 1; j <= selection.Count; j++)
                {
                    // This is a direct cast, so an item that is not a TaskItem throws here, and
                    // the outer catch reports it and skips the rest.
                    TaskItemWrapper task = new TaskItemWrapper((TaskItem)selection[j]);

                    if (task.IsSolriVexItem && task.FileInd.Length > 0 && task.FileNo.Length > 0)
                    {
                        AddInHelper.ShowFile(task.AppServiceName, task.FileInd, task.FileNo);
                    }
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError(e);
            }
        }

        /// <summary>
        /// Actions the bring-up of each SolriVex task in the running SolriVex instance.
        /// </summary>
        public static void ActionBup(Microsoft.Office.Interop.Outlook.Selection selection)
        {
            try
            {
                for (int j = 1; j <= selection.Count; j++)
                {
                    TaskItemWrapper task = new TaskItemWrapper((TaskItem)selection[j]);
                    if (task.IsSolriVexItem)
                    {
                        
                        // A new instance is created for each task, using that task's
                        // AppServiceName.
                        SolriVexInstance client = new SolriVexInstance(task.AppServiceName);
                        _logger.Debug("Got SolriVex instance");
                        try
                        {
                            client.Focus();
                            
                            client.RemotingEntryPoint.ActionBringUp(task.BringUpID);
                            _logger.Debug($"Actioned BringUp {task.BringUpID}");
                        }
                        catch (System.Runtime.Remoting.RemotingException re)
                        {
                            // A connection failure shows one informational message and breaks out
                            // of the loop, so a multi-item selection yields one message rather
                            // than one per task. Any other RemotingException goes to the outer
                            // catch, which also ends the loop.
                            if (re.Message.StartsWith("Failed to connect"))
                            {
                                Common.Globals.ShowInfo("Could not connect to SolriVex, please ensure SolriVex is running before actioning a bring-up.");
                                break;
                            }
                            else
                            {
                                throw re;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError(e);
            }
        }

        /// <summary>
        /// The Outlook task is deleted even when it is not a SolriVex item. The bring-up is deleted
        /// only when an app name and bring-up ID were captured.
        /// </summary>
        public static void DeleteBup(Microsoft.Office.Interop.Outlook.Selection selection)
        {
            try
            {
                for (int j = 1; j <= selection.Count; j++)
                {
                    TaskItemWrapper task = new TaskItemWrapper((TaskItem)selection[j]);
                    // These are the defaults for an item that is not eligible. An empty appName
                    // later skips the remote delete, so -1 and the current time are never sent.
                    int bupId = -1;
                    System.DateTime actDate = System.DateTime.Now;
                    string appName = "";
                    if (task.IsSolriVexItem && !task.IsBringUpIDNull)
                    {
                        // Values are copied into locals before Delete, and only these locals are
                        // used after the Outlook item is removed.
                        appName = task.AppServiceName;
                        bupId = task.BringUpID;
                        actDate = task.ActDate;
                    }
                    
                    // delete outlook item
                    task.OutlookTaskItem.Delete();
                    _logger.Debug("Deleted task from outlook");

                    // delete bup item
                    if (appName.Length > 0)
                    {
                        // The Outlook delete has already run, so if getting the client or
                        // DeleteBringUp throws, the Outlook task is already gone when the error is
                        // shown and the loop stops.
                        ClientInstance client = Globals.ThisAddIn.GetClientInstance(appName, false);
                        _logger.Debug("Got SolriVex client instance");
                        client.AddInEntryPoint.DeleteBringUp(bupId, actDate);
                        _logger.Debug($"Deleted BringUp {bupId}");
                    }
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError(e);
            }
        }
    }
}
