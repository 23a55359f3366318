using System;
using System.Windows.Forms;
using NLog;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The add-in's messages to the user: errors (also logged), information and yes/no questions.
    /// </summary>
    public static class Globals
    {
        private const string Caption = "SolriVex - Outlook AddIn";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void ShowError(Exception ex)
        {
            ShowError(ex.Message, ex);
        }

        public static void ShowError(string message)
        {
            _logger.Error(message);
            MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowError(string message, Exception ex)
        {
            _logger.Error(ex, message);
            var text = message == ex.Message ? message : message + Environment.NewLine + ex.Message;
            MessageBox.Show(text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowInfo(string message)
        {
            MessageBox.Show(message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowQuestion(string message)
        {
            return MessageBox.Show(message, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
