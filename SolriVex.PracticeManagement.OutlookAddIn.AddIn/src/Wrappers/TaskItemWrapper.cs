/*
 * Declares delegates only: a closed notification carrying a Guid, plus write and unload callbacks
 * whose sender is a TaskItemEventWrapper.
 */
using System;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers
{
    public delegate void WrapperClosedHander(Guid id);
}

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// Because cancel is passed by ref, the invoker sees any value the handler assigns.
    /// </summary>
    public delegate void TaskItemWrite(TaskItemEventWrapper sender, ref bool cancel);
    public delegate void TaskItemUnload(TaskItemEventWrapper sender);
}
