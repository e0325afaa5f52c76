using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MouseFocusPro.Native;

namespace MouseFocusPro.Services
{
    /// <summary>
    /// Registers global hotkeys such as "Alt+H" on a window's handle and runs the bound action
    /// when Windows sends WM_HOTKEY for it.
    /// </summary>
    public sealed class HotkeyManager : IDisposable
    {
        private readonly IntPtr _hwnd;
        private readonly HwndSource _source;
        private readonly Dictionary<int, Action> _actions = new();
        private int _nextId = 1;

        /// <summary>The window must already be shown, since its handle is needed.</summary>
        public HotkeyManager(Window window)
        {
            _hwnd = new WindowInteropHelper(window).Handle;
            _source = HwndSource.FromHwnd(_hwnd);
            _source.AddHook(WndProc);
        }

        /// <summary>
        /// Returns false, and binds nothing, when the text does not parse or Windows refuses the
        /// combination (another program holds it); the other hotkeys are unaffected.
        /// </summary>
        public bool Register(string hotkey, Action action)
        {
            if (!TryParse(hotkey, out uint modifiers, out uint vk)) return false;
            int id = _nextId++;
            if (!NativeMethods.RegisterHotKey(_hwnd, id, modifiers | NativeMethods.MOD_NOREPEAT, vk)) return false;
            _actions[id] = action;
            return true;
        }

        private static bool TryParse(string hotkey, out uint modifiers, out uint vk)
        {
            modifiers = 0;
            vk = 0;
            KeyGesture? gesture;
            // The converter throws on unknown key names and on keys that need a modifier.
            try { gesture = new KeyGestureConverter().ConvertFromInvariantString(hotkey) as KeyGesture; }
            catch { return false; }
            // No MOD_* constant stands for the Windows key, so such a hotkey cannot be registered.
            if (gesture == null || gesture.Modifiers.HasFlag(ModifierKeys.Windows)) return false;

            if (gesture.Modifiers.HasFlag(ModifierKeys.Alt)) modifiers |= NativeMethods.MOD_ALT;
            if (gesture.Modifiers.HasFlag(ModifierKeys.Control)) modifiers |= NativeMethods.MOD_CONTROL;
            if (gesture.Modifiers.HasFlag(ModifierKeys.Shift)) modifiers |= NativeMethods.MOD_SHIFT;
            vk = (uint)KeyInterop.VirtualKeyFromKey(gesture.Key);
            return true;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam carries the id given to RegisterHotKey.
            if (msg == NativeMethods.WM_HOTKEY && _actions.TryGetValue(wParam.ToInt32(), out Action? action))
            {
                action();
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            foreach (int id in _actions.Keys) NativeMethods.UnregisterHotKey(_hwnd, id);
            _actions.Clear();
            _source.RemoveHook(WndProc);
        }
    }
}
