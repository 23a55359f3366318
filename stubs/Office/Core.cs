// Stand-in for Office's shared COM types (office.dll, namespace Microsoft.Office.Core), which no registry serves:
// the ribbon interfaces an add-in implements or is handed by its Office host, and the command bar controls of the
// pre-ribbon menus. The host implements IRibbonUI and IRibbonControl. Only the members the callers use.
namespace Microsoft.Office.Core
{
    /// <summary>Implemented by an add-in: the ribbon XML for each ribbon the host shows.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The host's ribbon, handed to the add-in's onLoad callback.</summary>
    public interface IRibbonUI
    {
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    /// <summary>The ribbon control a callback is made for, and the window (Context) it is in.</summary>
    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }
    }

    /// <summary>A button of a command bar menu.</summary>
    public class CommandBarButton { }

    /// <summary>A pop-up menu of a command bar.</summary>
    public class CommandBarPopup { }
}
