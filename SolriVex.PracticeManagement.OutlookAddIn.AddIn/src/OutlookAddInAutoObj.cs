using System.Runtime.InteropServices;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// The object the add-in hands Office for its COM add-in's Object property, through which other programs
    /// reach the running add-in.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class OutlookAddInAutoObj
    {
    }
}
