/*
 * A form-region collection for one explorer or inspector window, whose FormRegion1 property picks
 * out the window's SeparateRegionTaskItem region if it has one.
 */
using A = Microsoft.Office.Tools.Outlook;
using O = Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        internal SeparateRegionTaskItem FormRegion1
        {
            get
            {
                foreach (Microsoft.Office.Tools.Outlook.IFormRegion formRegion in this)
                {
                    // This is an exact type match, so a subclass of SeparateRegionTaskItem is not
                    // returned, and with no match the property yields null.
                    if ((formRegion.GetType() == typeof(SeparateRegionTaskItem)))
                    {
                        return ((SeparateRegionTaskItem)(formRegion));
                    }
                }
                return null;
            }
        }

        public WindowFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) :
                base(list)
        {
        }
    }
}
