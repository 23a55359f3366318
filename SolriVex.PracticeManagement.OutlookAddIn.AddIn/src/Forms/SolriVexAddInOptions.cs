using System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// The add-in's options window, opened from the SolriVex menu of Outlook 2007's main window (its callers use
    /// no control of it; the options themselves are on the main window's ribbon).
    /// </summary>
    public class SolriVexAddInOptions : Form
    {
        public SolriVexAddInOptions()
        {
            Text = "SolriVex Options";
        }
    }
}
