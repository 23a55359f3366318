/*
 * Supplies Outlook with ribbon XML for each window type and receives the ribbon callbacks that XML
 * names. GetCustomUI picks an embedded XML resource by ribbon ID through GetResourceText, and
 * Ribbon_Load stores the ribbon UI Office builds from it. The task context-menu callbacks work on
 * the current Selection directly, using TaskItemWrapper to decide visibility and
 * TaskItemContextMenu to act. Most other callbacks resolve a per-window handler with
 * GetRibbonCallbackHandler and forward the call unchanged. They return a fixed default when no
 * handler is found, and report exceptions through Common.Globals.ShowError instead of rethrowing
 * them.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using O = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;

using SolriVex.PracticeManagement.OutlookAddIn.Common;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// Exposed to COM because Office finds the callbacks by name on this object, so any public
    /// callback named in the ribbon XML must keep its name and parameter list.
    /// </summary>
    [ComVisible(true)]
    public class RibbonManager : Office.IRibbonExtensibility, IRibbonCallbackHandler
    {
        /// <summary>
        /// Assigned in Ribbon_Load, and null until Office has loaded the ribbon.
        /// </summary>
        private Office.IRibbonUI ribbon;

        public RibbonManager()
        {
        }

        /// <summary>
        /// Returns the XML text for the requested ribbon ID. An ID not listed below gets an empty
        /// string, which Office treats as no customization for that window type. A listed ID whose
        /// resource is missing gets null from GetResourceText.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            Trace.WriteLine("GetCustomUI: " + ribbonID);

            switch (ribbonID)
            {
                case "Microsoft.Outlook.Mail.Compose":
                    return GetResourceText("SolriVex.PracticeManagement.OutlookAddIn.AddIn.RibbonXML.RibbonMailCompose.xml");
                case "Microsoft.Outlook.Mail.Read":
                    return GetResourceText("SolriVex.PracticeManagement.OutlookAddIn.AddIn.RibbonXML.RibbonMailRead.xml");
                case "Microsoft.Outlook.Explorer":
                    // The host's Application.Version string is parsed, and its first component is
                    // taken as the major version. If that is 11, the test fails, control reaches
                    // the break, and the explorer gets an empty string.
                    if (new System.Version(Globals.ThisAddIn.Application.Version).Major >= 12)
                    {
                        return GetResourceText("SolriVex.PracticeManagement.OutlookAddIn.AddIn.RibbonXML.RibbonExplorer.xml");
                    }
                    break;
                case "Microsoft.Outlook.Appointment":
                    return GetResourceText("SolriVex.PracticeManagement.OutlookAddIn.AddIn.RibbonXML.RibbonAppointment.xml");
            }
            return string.Empty;
        }

        /// <summary>
        /// Image callback for the ribbon. It looks the name up in the project resources and returns
        /// the Bitmap, or null when no resource has that name or the resource is of another type.
        /// </summary>
        public System.Drawing.Bitmap Ribbon_LoadImage(string imageName)
        {
            object obj = Properties.Resources.ResourceManager.GetObject(imageName);
            if (obj is System.Drawing.Bitmap)
            {
                return (System.Drawing.Bitmap)obj;
            }
            return null;
        }

        /// <summary>
        /// Office calls this when the ribbon has loaded. The ribbon UI is kept in the field and
        /// also published on Globals.ThisAddIn.RibbonManager, where code outside this class can
        /// reach it.
        /// </summary>
        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            Trace.WriteLine("Ribbon_Load");

            this.ribbon = ribbonUI;
            Globals.ThisAddIn.RibbonManager = ribbonUI;
        }

        /// <summary>
        /// Scans the assembly's manifest resource names for one equal to resourceName, ignoring
        /// case. It then opens the stream under the manifest's own spelling, because
        /// GetManifestResourceStream matches names exactly, and returns the first match's full
        /// text.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (System.IO.StreamReader resourceReader = new System.IO.StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            // No name matched, so GetCustomUI passes null back to Office rather than XML.
            return null;
        }

        #region Tasks Context Menu Ribbon Control

        /// <summary>
        /// Shows the task context menu when at least one selected item is a task that
        /// TaskItemWrapper reports as SolriVex. Non-task items are skipped, so a mixed selection
        /// can still show it.
        /// </summary>
        public bool SolriVexTaskContext_GetVisible(Office.IRibbonControl control)
        {
            // A context that is not a Selection, or an empty selection, hides the menu.
            if (control.Context is O.Selection)
            {
                O.Selection selection = (O.Selection)control.Context;
                if (selection.Count > 0)
                {
                    // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= selection.Count; ++i)
                    {
                        // The type test comes first, so a TaskItemWrapper is built only for task
                        // items, and the loop ends at the first match.
                        if (selection[i] is O.TaskItem && new TaskItemWrapper(selection[i] as O.TaskItem).IsSolriVexItem)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Routes a context-menu click by control ID. Each single and Multi ID pair shares one
        /// TaskItemContextMenu method, which walks the whole selection itself. An ID not listed, or
        /// a context that is not a Selection, does nothing. Nothing is caught here, because each
        /// called method catches and reports its own errors.
        /// </summary>
        public void SolriVexTaskContext_Action(Office.IRibbonControl control)
        {
            if (control.Context is O.Selection)
            {
                O.Selection selection = (O.Selection)control.Context;

                switch (control.Id)
                {
                    case "SolriVexTaskConnect":
                    case "SolriVexTaskConnectMulti":
                        TaskItemContextMenu.ConnectToFile(selection);
                        break;
                    case "SolriVexTaskAction":
                    case "SolriVexTaskActionMulti":
                        TaskItemContextMenu.ActionBup(selection);
                        break;
                    case "SolriVexTaskDelete":
                    case "SolriVexTaskDeleteMulti":
                        TaskItemContextMenu.DeleteBup(selection);
                        break;
                }
            }
        }

        #endregion Tasks Context Menu Ribbon Control

        #region Method Calls

        /// <summary>
        /// Finds the object that answers callbacks for the control's window. That is the explorer
        /// wrapper when an explorer can be found, and otherwise the inspector wrapper looked up by
        /// the control's context. Callers check the result for null and fall back to a default.
        /// </summary>
        private IRibbonCallbackHandler GetRibbonCallbackHandler(Office.IRibbonControl control)
        {
            // Get the explorer for this control. The only way we can always get
            // the explorer is by getting it from the Selections parent if the control is one.
            O.Explorer explorer = null;
            O.Selection selection = control.Context as O.Selection;
            // Because 'as' binds tighter than '??', this reads (Parent as Explorer) ?? (Context as
            // Explorer). The Selection's parent explorer is tried first, and a context that is
            // itself an Explorer second.
            explorer = (selection != null ? selection.Parent : null) as O.Explorer ?? control.Context as O.Explorer;

            if (explorer != null)
            {
                return Globals.ThisAddIn.GetExplorerWrapper(explorer);
            }
            else
            {
                // Every context that yields no explorer goes to the inspector lookup, with the
                // context object passed as is.
                return Globals.ThisAddIn.GetInspectorWrapper(control.Context);
            }
        }

        /// <summary>
        /// Sets the pattern for the callbacks below: resolve the handler, forward the call, and
        /// return a default when there is no handler. On an exception they show the error and
        /// return a default instead of rethrowing to Office. Here both defaults are 0, so the
        /// dropdown shows no items.
        /// </summary>
        public int DropDown_GetItemCount(Office.IRibbonControl control)
        {
            // Each Trace.WriteLine carries the control ID, so the order of Office's callbacks can
            // be followed in trace output.
            Trace.WriteLine("DropDown_GetItemCount: " + control.Id);
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.DropDown_GetItemCount(control);
                }
                return 0;

            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting dropdown item count", e);
                return 0;
            }
        }

        /// <summary>
        /// An empty label is returned both without a handler and on failure.
        /// </summary>
        public string DropDown_GetItemLabel(Office.IRibbonControl control, int index)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.DropDown_GetItemLabel(control, index);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting dropdown item label", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Index 0 is the fallback for both the missing-handler and failure cases.
        /// </summary>
        public int DropDown_GetSelectedItemIndex(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.DropDown_GetSelectedItemIndex(control);
                }
                return 0;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting dropdown selected item index", e);
                return 0;
            }
        }

        /// <summary>
        /// Forwards the chosen item's ID and index unchanged, and with no handler the change is
        /// ignored.
        /// </summary>
        public void DropDown_OnAction(Office.IRibbonControl control, string itemID, int itemIndex)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    handler.DropDown_OnAction(control, itemID, itemIndex);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error handling dropdown change", e);
            }
        }

        public string EditBox_GetText(Office.IRibbonControl control)
        {
            Trace.WriteLine("EditBox_GetText: " + control.Id);
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.EditBox_GetText(control);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting editbox text", e);
                return string.Empty;
            }
        }

        public string EditBox_GetScreenTip(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.EditBox_GetScreenTip(control);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting editbox screentip", e);
                return string.Empty;
            }
        }

        public string EditBox_GetSuperTip(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.EditBox_GetSuperTip(control);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting editbox supertip", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// The edited text is passed on unchanged, and with no handler it is dropped.
        /// </summary>
        public void EditBox_OnChange(Office.IRibbonControl control, string text)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    handler.EditBox_OnChange(control, text);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error handling editbox change", e);
            }
        }

        /// <summary>
        /// Unlike most callbacks here, both the no-handler and failure paths fall through to the
        /// single return at the end. So the edit box stays enabled unless a handler disables it.
        /// </summary>
        public bool EditBox_GetEnabled(Office.IRibbonControl control)
        {
            Trace.WriteLine("EditBox_GetEnabled: " + control.Id);
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.EditBox_GetEnabled(control);
                }

            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting edit box enabled state", e);
            }

            return true;
        }

        public string Button_GetLabel(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.Button_GetLabel(control);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting button label", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same fall-through shape as EditBox_GetEnabled, so a button is visible unless its handler
        /// hides it.
        /// </summary>
        public bool Button_GetVisible(Office.IRibbonControl control)
        {
            Trace.WriteLine("Button_GetVisible: " + control.Id);
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.Button_GetVisible(control);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting button visible state", e);
            }

            return true;
        }

        public void Button_OnAction(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    handler.Button_OnAction(control);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error handling button click", e);
            }
        }

        /// <summary>
        /// Fallbacks differ by path: with no handler the button is enabled, but if resolving or
        /// asking the handler throws, it is disabled.
        /// </summary>
        public bool Button_GetEnabled(Office.IRibbonControl control)
        {
            Trace.WriteLine("Button_GetEnabled: " + control.Id);
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.Button_GetEnabled(control);
                }
                return true;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting button enabled state", e);
                return false;
            }
        }

        public void CheckBox_OnAction(Office.IRibbonControl control, bool isChecked)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    handler.CheckBox_OnAction(control, isChecked);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error handling checkbox change", e);
            }
        }

        /// <summary>
        /// Unchecked is the fallback in both cases.
        /// </summary>
        public bool CheckBox_GetPressed(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.CheckBox_GetPressed(control);
                }
                return false;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting checkbox checked state", e);
                return false;
            }
        }

        /// <summary>
        /// Unlike Button_GetEnabled, a failure here still returns true and leaves the check box
        /// enabled.
        /// </summary>
        public bool CheckBox_GetEnabled(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.CheckBox_GetEnabled(control);
                }
                return true;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting checkbox enabled state", e);
                return true;
            }
        }

        /// <summary>
        /// The handler's answer is traced with the control ID, and with no handler or on failure
        /// the group is shown.
        /// </summary>
        public bool Group_GetVisible(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    bool visible = handler.Group_GetVisible(control);
                    Trace.WriteLine("Group_GetVisible: " + control.Id + " " + visible);
                    return visible;
                }
                Trace.WriteLine("Group_GetVisible: " + control.Id + " No Handler found");
                return true;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting group visible state", e);
                return true;
            }
        }

        public string LabelControl_GetLabel(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.LabelControl_GetLabel(control);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting label text", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Picks the tab label from the host's major version without consulting any handler. A
        /// first version component of 15 or more gives the all-capitals label, and 14 gives the
        /// mixed-case one.
        /// </summary>
        public string TabGetSolriVexLabel(Office.IRibbonControl control)
        {
            if (new System.Version(Globals.ThisAddIn.Application.Version).Major >= 15)
                return "SOLRIVEX";
            else
                return "SolriVex";
        }

        #endregion Method Calls

        #region Toggle Callback

        /// <summary>
        /// The new pressed state from Office is passed through unchanged.
        /// </summary>
        public void Toggle_OnAction(Office.IRibbonControl control, bool pressed)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    handler.Toggle_OnAction(control, pressed);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error handling toggle button click", e);
            }
        }

        public System.Drawing.Bitmap Toggle_OnOffImage(Office.IRibbonControl control)
        {
            // Starts as null, so no image is returned when there is no handler or the handler
            // throws.
            System.Drawing.Bitmap image = null;
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    image = handler.Toggle_OnOffImage(control);
                }
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error returning toggle button image", e);
            }
            return image;
        }

        /// <summary>
        /// A toggle reads as pressed when there is no handler or the lookup fails.
        /// </summary>
        public bool Toggle_Pressed(Office.IRibbonControl control)
        {
            try
            {
                IRibbonCallbackHandler handler = GetRibbonCallbackHandler(control);
                if (handler != null)
                {
                    return handler.Toggle_Pressed(control);
                }
                return true;
            }
            catch (Exception e)
            {
                Common.Globals.ShowError("Error getting toggle button pressed state", e);
                return true;
            }
        }

        #endregion Toggle Callback


    }
}
