using System;
using System.Windows;
using System.Windows.Input;

namespace BelveDex
{
    /// <summary>
    /// Shows the wait cursor over a window for the length of a using block; Dispose restores the
    /// cursor the window had before.
    /// </summary>
    public class CursorManager : IDisposable
    {
        private readonly Window _window;
        private readonly Cursor _previous;

        public CursorManager(Window window)
            : this(window, false)
        {
        }

        /// <param name="bForce">Also forces the wait cursor over child controls that set their own cursor.</param>
        public CursorManager(Window window, bool bForce)
        {
            _window = window;
            _previous = window.Cursor;
            window.ForceCursor = bForce;
            ShowWait();
        }

        public Cursor ShowWait()
        {
            return SetCursor(Cursors.Wait);
        }

        /// <summary>
        /// Shows the normal cursor, e.g. before a message box; returns the cursor shown before.
        /// </summary>
        public Cursor ShowDefault()
        {
            return SetCursor(null);
        }

        private Cursor SetCursor(Cursor cursor)
        {
            Cursor before = _window.Cursor;
            _window.Cursor = cursor;
            return before;
        }

        public void Dispose()
        {
            _window.Cursor = _previous;
            _window.ForceCursor = false;
        }
    }
}
