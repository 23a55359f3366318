using System;
using System.Windows.Forms;

namespace SolriVex.DocumentManagement.Client
{
    /// <summary>
    /// Scope around a message box shown for an owner window. Centring the box over its owner needs a
    /// Win32 window hook, which WinForms under Mono does not offer; there the box keeps the position
    /// the toolkit gives it.
    /// </summary>
    public sealed class DialogCenteringService : IDisposable
    {
        private IWin32Window _owner;

        public DialogCenteringService(IWin32Window owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        public void Dispose()
        {
            _owner = null;
        }
    }
}
