namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// The add-in's running objects, as the VSTO designer declares them: the add-in, set by its Initialize, and
    /// the runtime's factory, set by its constructor. Its messages go through the Common Globals.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }

        internal static void ShowInfo(string message)
        {
            Common.Globals.ShowInfo(message);
        }

        internal static void ShowError(string message)
        {
            Common.Globals.ShowError(message);
        }
    }
}
