using Microsoft.Office.Core;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    /// <summary>
    /// This interface defines all callback methods that need to be implemented by callers of the RibbonHelper partial class
    /// </summary>
    public interface IRibbonCallbackHandler
    {
        // Dynamic menu callback subroutines
        int DropDown_GetItemCount(IRibbonControl control);
        /// <summary>
        /// The index is zero-based and below the value returned by DropDown_GetItemCount.
        /// </summary>
        string DropDown_GetItemLabel(IRibbonControl control, int index);
        int DropDown_GetSelectedItemIndex(IRibbonControl control);

        /// <summary>
        /// Signatures must match what Office expects for each ribbon callback, or Office cannot
        /// invoke it.
        /// </summary>
        void DropDown_OnAction(IRibbonControl control, string itemID, int itemIndex);

        // EditBox callback subroutines
        string EditBox_GetText(IRibbonControl control);
        string EditBox_GetScreenTip(IRibbonControl control);
        string EditBox_GetSuperTip(IRibbonControl control);
        bool EditBox_GetEnabled(IRibbonControl control);

        /// <summary>
        /// Receives the text as entered in the edit box.
        /// </summary>
        void EditBox_OnChange(IRibbonControl control, string text);

        // Button callback subroutines
        // Control can be a Button, ButtonGroup, Split

        string Button_GetLabel(IRibbonControl control);
        bool Button_GetVisible(IRibbonControl control);

        void Button_OnAction(IRibbonControl control);
        bool Button_GetEnabled(IRibbonControl control);

        // CheckBox callback subroutines
        void CheckBox_OnAction(IRibbonControl control, bool isChecked);
        bool CheckBox_GetPressed(IRibbonControl control);
        bool CheckBox_GetEnabled(IRibbonControl control);

        bool Group_GetVisible(IRibbonControl control);

        string LabelControl_GetLabel(IRibbonControl control);

        /// <summary>
        /// The pressed value is the toggle's new state after the click.
        /// </summary>
        void Toggle_OnAction(IRibbonControl control, bool pressed);

        bool Toggle_Pressed(IRibbonControl control);

        System.Drawing.Bitmap Toggle_OnOffImage(IRibbonControl control);

    }
}
