using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MHook
{
    /// <summary>
    /// Handles a key. Returning false swallows it.
    /// </summary>
    public delegate bool KBEventHandler(Keys key);

    /// <summary>
    /// A global low-level keyboard hook.
    /// </summary>
    public class KeyboardHook : Hook
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105;

        public event KBEventHandler KeyDown;
        public event KBEventHandler KeyUp;

        /// <summary>
        /// Installs the hook.
        /// </summary>
        public void Hook()
        {
            Install(WH_KEYBOARD_LL);
        }

        protected override bool OnMessage(int message, IntPtr lParam)
        {
            KBEventHandler handler = null;
            if (message == WM_KEYDOWN || message == WM_SYSKEYDOWN)
                handler = KeyDown;
            else if (message == WM_KEYUP || message == WM_SYSKEYUP)
                handler = KeyUp;
            // vkCode is the first field of KBDLLHOOKSTRUCT
            return handler == null || handler((Keys)Marshal.ReadInt32(lParam));
        }
    }
}
