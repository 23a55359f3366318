namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn
{
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    
    
    /// <summary>
    /// Represents the collection of application extensions.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThisRibbonCollection"/> class.
        /// </summary>
        /// <param name="factory">Ribbon factory.</param>
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }
        
        /// <summary>
        /// Gets the single instance of the customization.
        /// </summary>
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            // Returns the ribbon customizations for the given inspector window.
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }

        /// <summary>
        /// Gets the single instance of the customization.
        /// </summary>
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            // Returns the ribbon customizations for the given explorer window.
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }
}
