/*
 * Gives every ribbon callback a default so that a wrapper overrides only the controls it owns. The
 * getters return 0, an empty string or null, the enabled and visible checks return true, a check
 * box reads unpressed and a toggle reads pressed. Each instance gets its own Guid, which is passed
 * to Closed listeners when a subclass calls OnClosed.
 */
using System;
namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    namespace Wrappers
    {
        public abstract class WrapperBase : IRibbonCallbackHandler
        {
            public event WrapperClosedHander Closed;

            public Guid Id { get; private set; }

            /// <summary>
            /// Nothing in this class calls it, so each subclass raises Closed itself. The Id lets a
            /// listener tell which wrapper closed.
            /// </summary>
            protected void OnClosed()
            {
                // Checking for null avoids invoking an event that has no subscribers.
                if (Closed != null)
                {
                    Closed(Id);
                }
            }

            
            public WrapperBase()
            {
                // A new Guid for each instance keeps the ids distinct between wrappers.
                Id = Guid.NewGuid();
            }

            public virtual int DropDown_GetItemCount(Microsoft.Office.Core.IRibbonControl control)
            {
                return 0;
            }

            public virtual string DropDown_GetItemLabel(Microsoft.Office.Core.IRibbonControl control, int index)
            {
                return string.Empty;
            }

            public virtual int DropDown_GetSelectedItemIndex(Microsoft.Office.Core.IRibbonControl control)
            {
                return 0;
            }

            public virtual void DropDown_OnAction(Microsoft.Office.Core.IRibbonControl control, string itemID, int itemIndex)
            {
            }

            public virtual string EditBox_GetText(Microsoft.Office.Core.IRibbonControl control)
            {
                return string.Empty;
            }

            public virtual string EditBox_GetScreenTip(Microsoft.Office.Core.IRibbonControl control)
            {
                return string.Empty;
            }

            public virtual string EditBox_GetSuperTip(Microsoft.Office.Core.IRibbonControl control)
            {
                return string.Empty;
            }

            /// <summary>
            /// Edit boxes, buttons and check boxes default to enabled, and groups and buttons
            /// default to visible.
            /// </summary>
            public virtual bool EditBox_GetEnabled(Microsoft.Office.Core.IRibbonControl control)
            {
                return true; 
            }

            public virtual void EditBox_OnChange(Microsoft.Office.Core.IRibbonControl control, string text)
            {
            }

            public virtual string Button_GetLabel(Microsoft.Office.Core.IRibbonControl control)
            {
                return string.Empty;
            }

            public virtual bool Button_GetVisible(Microsoft.Office.Core.IRibbonControl control)
            {
                return true;
            }

            public virtual void Button_OnAction(Microsoft.Office.Core.IRibbonControl control)
            {
            }

            public virtual bool Button_GetEnabled(Microsoft.Office.Core.IRibbonControl control)
            {
                return true;
            }

            public virtual void CheckBox_OnAction(Microsoft.Office.Core.IRibbonControl control, bool isChecked)
            {
            }

            /// <summary>
            /// Check boxes default to unpressed, whereas Toggle_Pressed below defaults to pressed.
            /// </summary>
            public virtual bool CheckBox_GetPressed(Microsoft.Office.Core.IRibbonControl control)
            {
                return false;
            }

            public virtual bool CheckBox_GetEnabled(Microsoft.Office.Core.IRibbonControl control)
            {
                return true;
            }

            public virtual bool Group_GetVisible(Microsoft.Office.Core.IRibbonControl control)
            {
                return true;
            }

            public virtual string LabelControl_GetLabel(Microsoft.Office.Core.IRibbonControl control)
            {
                return string.Empty;
            }

            public virtual void Toggle_OnAction(Microsoft.Office.Core.IRibbonControl control, bool pressed)
            {
            }

            public virtual bool Toggle_Pressed(Microsoft.Office.Core.IRibbonControl control)
            {
                return true;
            }

            /// <summary>
            /// Returning null leaves the toggle without an image unless a subclass supplies one.
            /// </summary>
            public virtual System.Drawing.Bitmap Toggle_OnOffImage(Microsoft.Office.Core.IRibbonControl control)
            {
                return null;
            }
        }
    }
}
