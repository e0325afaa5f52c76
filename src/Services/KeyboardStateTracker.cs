using System;
using System.Threading;
using MouseFocusPro.Native;

namespace MouseFocusPro.Services
{
    /// <summary>
    /// Keeps the Ctrl/Shift state current from a background thread, so the render tick only reads
    /// two fields and never waits on a key-state call.
    /// </summary>
    public sealed class KeyboardStateTracker : IDisposable
    {
        // A few milliseconds is far below one frame at 60 fps, so a press shows on the next tick.
        private const int PollIntervalMs = 5;

        private volatile bool _isCtrlDown;
        private volatile bool _isShiftDown;
        private volatile bool _disposed;

        public KeyboardStateTracker()
        {
            // A background thread does not keep the process alive if Dispose is never called.
            new Thread(Poll) { IsBackground = true, Name = "KeyboardStateTracker" }.Start();
        }

        public bool IsCtrlDown => _isCtrlDown;
        public bool IsShiftDown => _isShiftDown;

        private void Poll()
        {
            while (!_disposed)
            {
                _isCtrlDown = NativeMethods.IsKeyDown(NativeMethods.VK_CONTROL);
                _isShiftDown = NativeMethods.IsKeyDown(NativeMethods.VK_SHIFT);
                Thread.Sleep(PollIntervalMs);
            }
        }

        public void Dispose() => _disposed = true;
    }
}
