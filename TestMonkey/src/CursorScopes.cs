using System;
using System.Windows.Forms;

namespace Renmeza.Torridon.LookAndFeel
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Shows the wait cursor on a control until disposed.
    /// </summary>
    public class DisplayWaitCursor : IDisposable
    {
        private readonly Control mOwner;
        private readonly Cursor mPrevious;

        public DisplayWaitCursor(Control Owner) : this(Owner, Cursors.WaitCursor) { }

        protected DisplayWaitCursor(Control Owner, Cursor Shown)
        {
            mOwner = Owner;
            mPrevious = Owner.Cursor;
            Owner.Cursor = Shown;
        }

        public void Dispose()
        {
            mOwner.Cursor = mPrevious;
        }
    }

    /// <summary>
    /// Shows the app-starting cursor (busy, but still usable) on a control until disposed.
    /// </summary>
    public class DisplayAppStartingCursor : DisplayWaitCursor
    {
        public DisplayAppStartingCursor(Control Owner) : base(Owner, Cursors.AppStarting) { }
    }
}
