using System;
using System.Runtime.InteropServices;

namespace MHook
{
    /// <summary>
    /// Handles a mouse button or wheel event. Returning false swallows it.
    /// </summary>
    public delegate bool MouseHookEventHandler(MouseHookEventArgs e);

    public class MouseHookEventArgs : EventArgs
    {
        public Hook.MouseButton button;
        /// <summary>
        /// 0 for XBUTTON1, 1 for XBUTTON2, -1 when the button is no X button.
        /// </summary>
        public int xbutton;

        public MouseHookEventArgs(Hook.MouseButton button, int xbutton)
        {
            this.button = button;
            this.xbutton = xbutton;
        }
    }

    /// <summary>
    /// A global low-level mouse hook.
    /// </summary>
    public class MouseHook : Hook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, WM_RBUTTONDOWN = 0x204, WM_RBUTTONUP = 0x205,
            WM_MBUTTONDOWN = 0x207, WM_MBUTTONUP = 0x208, WM_MOUSEWHEEL = 0x20A, WM_XBUTTONDOWN = 0x20B, WM_XBUTTONUP = 0x20C;

        public event MouseHookEventHandler MouseButtonDown;
        public event MouseHookEventHandler MouseButtonUp;
        public event MouseHookEventHandler MouseWheelDown;
        public event MouseHookEventHandler MouseWheelUp;

        /// <summary>
        /// Installs the hook.
        /// </summary>
        public void Hook()
        {
            Install(WH_MOUSE_LL);
        }

        /// <summary>
        /// Returning true lets the event continue to other hooks and windows; false swallows it.
        /// </summary>
        protected override bool OnMessage(int message, IntPtr lParam)
        {
            // the signed high word of MSLLHOOKSTRUCT.mouseData: the wheel's delta, or the X button
            int data = Marshal.ReadInt32(lParam, 8) >> 16;
            switch (message)
            {
                case WM_LBUTTONDOWN:
                    return raise(MouseButtonDown, MouseButton.Left, -1);
                case WM_LBUTTONUP:
                    return raise(MouseButtonUp, MouseButton.Left, -1);
                case WM_RBUTTONDOWN:
                    return raise(MouseButtonDown, MouseButton.Right, -1);
                case WM_RBUTTONUP:
                    return raise(MouseButtonUp, MouseButton.Right, -1);
                case WM_MBUTTONDOWN:
                    return raise(MouseButtonDown, MouseButton.Middle, -1);
                case WM_MBUTTONUP:
                    return raise(MouseButtonUp, MouseButton.Middle, -1);
                case WM_XBUTTONDOWN:
                    // The high word holds 1 for XBUTTON1 and 2 for XBUTTON2, so subtracting one
                    // gives the 0 or 1 promised by MouseHookEventArgs.xbutton.
                    return raise(MouseButtonDown, MouseButton.XButton, data - 1);
                case WM_XBUTTONUP:
                    return raise(MouseButtonUp, MouseButton.XButton, data - 1);
                case WM_MOUSEWHEEL:
                    // A positive delta is wheel rotation away from the user and counts as up.
                    // Wheel events carry the middle button and no X button.
                    return raise(data > 0 ? MouseWheelUp : MouseWheelDown, MouseButton.Middle, -1);
            }
            // Moves and any other messages are never swallowed.
            return true;
        }

        private static bool raise(MouseHookEventHandler handler, MouseButton button, int xbutton)
        {
            // Without subscribers the event passes on; a subscriber returning false swallows it.
            return handler == null || handler(new MouseHookEventArgs(button, xbutton));
        }
    }
}
