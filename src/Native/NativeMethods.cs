using System;
using System.Runtime.InteropServices;

namespace MouseFocusPro.Native
{
    /// <summary>
    /// Thin P/Invoke layer. No win32.* wrapper classes; only the handful of calls this app needs.
    /// </summary>
    internal static class NativeMethods
    {
        // ---- Window/color/keyboard constants ----

        public const int GWL_EXSTYLE = -20;
        /// <summary>
        /// WS_EX_TRANSPARENT with WS_EX_LAYERED lets mouse input pass through to the windows below.
        /// </summary>
        public const int WS_EX_TRANSPARENT = 0x20;
        public const int WS_EX_LAYERED = 0x80000;
        /// <summary>
        /// WS_EX_TOOLWINDOW keeps the window out of the Alt+Tab list, and WS_EX_NOACTIVATE stops
        /// clicks or showing it from taking focus.
        /// </summary>
        public const int WS_EX_TOOLWINDOW = 0x80;
        public const int WS_EX_NOACTIVATE = 0x08000000;
        public const int WS_EX_TOPMOST = 0x8;
        public const int WM_HOTKEY = 0x0312;

        public const uint MOD_ALT = 0x0001;
        public const uint MOD_CONTROL = 0x0002;
        public const uint MOD_SHIFT = 0x0004;

        // MOD_NOREPEAT tells Windows itself to only send WM_HOTKEY once per physical
        // press, instead of a steady stream of repeats for as long as the combo stays
        // held (follows the key's Windows auto-repeat rate).
        public const uint MOD_NOREPEAT = 0x4000;

        public const int VK_CONTROL = 0x11;
        public const int VK_SHIFT = 0x10;
        public const int VK_LBUTTON = 0x01;
        public const int VK_RBUTTON = 0x02;

        // ---- SetWindowPos flags ----

        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOACTIVATE = 0x0010;
        public const uint SWP_FRAMECHANGED = 0x0020;
        public const uint WDA_NONE = 0x00000000;
        /// <summary>
        /// WDA_EXCLUDEFROMCAPTURE leaves the window visible on screen but absent from screen
        /// captures.
        /// </summary>
        public const uint WDA_EXCLUDEFROMCAPTURE = 0x00000011;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int X, Y; }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr", SetLastError = true)]
        public static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        public static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        // Called by the overlay on every render tick.
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        // ---- Display affinity ----
        //
        // Used to hide our own click-through overlay window from screen captures
        // while the zoom magnifier takes them — otherwise the capture itself reads
        // back our own full-screen window.

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowDisplayAffinity(IntPtr hWnd, uint dwAffinity);

        public static void MakeClickThrough(System.Windows.Window window)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            // The new flags are OR-ed into the current extended style so the styles WPF already
            // set are kept.
            int ex = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, ex | WS_EX_TRANSPARENT | WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
        }

        /// <summary>
        /// The high bit of GetAsyncKeyState reports whether the key is down right now, independent
        /// of which window has focus.
        /// </summary>
        public static bool IsKeyDown(int vKey) => (GetAsyncKeyState(vKey) & 0x8000) != 0;
    }
}
