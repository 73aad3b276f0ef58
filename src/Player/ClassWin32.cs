/*
 * Puts a native window that already exists into the WPF tree by making it a child of the host's
 * window, and declares the user32 calls and structures the player code uses to move and measure
 * that window, read the cursor, focus it and capture the mouse. The host neither creates nor
 * destroys the window; it only reparents the handle it is given.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace DAction360D.Player
{
    /// <summary>
    /// Hosts the native player's render window in the WPF tree, with the user32 calls the player
    /// needs.
    /// </summary>
    public class ClassWin32 : HwndHost
    {
        /// <summary>
        /// Supplied by the caller and kept unchanged for the host's life.
        /// </summary>
        private readonly IntPtr _hwnd;

        public ClassWin32(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        /// <summary>
        /// The hosted native window.
        /// </summary>
        public IntPtr HwndHost => _hwnd;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // WPF calls this when the host needs its window: the given handle is made a child of
            // the host's parent and returned as the hosted window.
            SetParent(_hwnd, hwndParent.Handle);
            return new HandleRef(this, _hwnd);
        }

        /// <summary>
        /// The native player destroys its window when it shuts down.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }

        /// <summary>
        /// POINT and RECT follow the Win32 layouts field by field, so their field order must stay
        /// as it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        /// <summary>
        /// GetCursorPos and GetWindowRect report in screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// SetCapture sends the mouse input to the window until ReleaseCapture is called.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
