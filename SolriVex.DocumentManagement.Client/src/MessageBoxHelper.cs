using System.Windows.Forms;
using System.Threading;
using SolriVex.Common;

namespace SolriVex.DocumentManagement.Client
{
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Display yes no message box with SolriVex prefix in caption
        /// </summary>
        /// <param name="owner">Message box owner window</param>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <param name="syncContext">Parent window synchronisation context (optional)</param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult ShowYesNo(IWin32Window owner, string message, string caption, SynchronizationContext syncContext = null)
        {
            // A null caption becomes "SolriVex"; others get the prefix unless they already start
            // with it (case-sensitive).
            caption = CheckCaption(caption);

            // The active form always wins over the owner passed in; that owner is used only when
            // no form is active.
            IWin32Window top = Form.ActiveForm;
            owner = top ?? owner;

            // With no sync context the box is shown on the calling thread, without RightToLeft
            // reading.
            if (syncContext == null)
            {
                if (owner != null)
                {
                    using (new DialogCenteringService(owner))
                    {
                        return MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                }
                return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            var container = new DialogResultContainer();
            // Send blocks until the box closes on the context thread, so the result is set before
            // it is read.
            syncContext.Send((state) =>
            {
                if (owner != null)
                {
                    using (new DialogCenteringService(owner))
                    {
                        ((DialogResultContainer)state).Result = MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                    }
                }
                else
                {
                    ((DialogResultContainer)state).Result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                }
            }, container);
            return container.Result;
        }

        /// <summary>
        /// Class for dialog result since references cannot be used in method lambda expressions
        /// </summary>
        private class DialogResultContainer
        {
            public DialogResult Result { get; set; }
        }

        /// <summary>
        /// Display message box
        /// Uses form active windows as owner
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult Show(string message, string caption)
        {
            return Show(Form.ActiveForm, message, caption);
        }

        /// <summary>
        /// Display message box
        /// Uses form active windows as owner
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <param name="buttons"></param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons)
        {
            return Show(Form.ActiveForm, message, caption, buttons, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Display message box
        /// Uses form active windows as owner
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(Form.ActiveForm, message, caption, buttons, icon);
        }

        /// <summary>
        /// Display message box
        /// </summary>
        /// <param name="owner">Message box owner window</param>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult Show(IWin32Window owner, string message, string caption)
        {
            return Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Display message box
        /// </summary>
        /// <param name="owner">Message box owner window</param>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <param name="buttons">The dialog box buttons</param>
        /// <param name="icon">The dialog box icon</param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // No caption prefix is added by any Show overload, unlike ShowYesNo and ShowError.
            DialogResult rval;

            IWin32Window top = Form.ActiveForm;
            owner = top ?? owner;

            if (owner != null)
            {
                using (new DialogCenteringService(owner))
                {
                    // Every Show and ShowError box uses RtlReading, as does ShowYesNo when a sync
                    // context is given.
                    rval = MessageBox.Show(owner, message, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                }
            }
            else
            {
                rval = MessageBox.Show(message, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
            }
            return rval;
        }

        /// <summary>
        /// Display error message box with SolriVex prefix in caption
        /// </summary>
        /// <param name="owner">Message box owner window</param>
        /// <param name="message">Message text</param>
        /// <param name="caption">Caption text</param>
        /// <returns>Dialog result selected by user</returns>
        public static DialogResult ShowError(IWin32Window owner, string message, string caption)
        {
            caption = CheckCaption(caption);

            DialogResult rval;

            IWin32Window top = Form.ActiveForm;
            owner = top ?? owner;

            if (owner != null)
            {
                using (new DialogCenteringService(owner))
                {
                    rval = MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
                }
            }
            else
            {
                rval = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading);
            }
            return rval;
        }

        /// <summary>
        /// Checks caption to make sure it contains the SolriVex prefix
        /// </summary>
        /// <param name="caption">Caption text</param>
        /// <returns>Caption text with SolriVex prefix</returns>
        private static string CheckCaption(string caption)
        {
            if (caption == null)
            {
                caption = "SolriVex";
            }
            else if (!caption.StartsWith("SolriVex"))
            {
                caption = string.Format("{0} {1}", "SolriVex", caption);
            }
            return caption;
        }
    }
}
