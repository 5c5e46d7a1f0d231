using System;
using System.Runtime.InteropServices;

namespace MHook
{
    /// <summary>
    /// Base of the global low-level hooks. Each subclass installs its hook type with its own Hook().
    /// </summary>
    public abstract class Hook
    {
        public enum MouseButton { Left, Right, Middle, XButton }

        protected delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        private IntPtr hookHandle;
        // kept here so that the delegate user32 calls is not collected
        private HookProc proc;

        /// <summary>
        /// Gets whether the hook is installed.
        /// </summary>
        public bool IsHooked
        {
            get { return hookHandle != IntPtr.Zero; }
        }

        /// <summary>
        /// Installs a hook of the given type, unless this object already holds one.
        /// </summary>
        protected void Install(int idHook)
        {
            if (!IsHooked)
            {
                proc = new HookProc(hookProc);
                hookHandle = SetWindowsHookEx(idHook, proc, Marshal.GetHINSTANCE(typeof(Hook).Module), 0);
            }
        }

        /// <summary>
        /// Removes the hook.
        /// </summary>
        public void Unhook()
        {
            if (IsHooked)
            {
                UnhookWindowsHookEx(hookHandle);
                hookHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Handles one message. Returning false swallows the input.
        /// </summary>
        protected abstract bool OnMessage(int message, IntPtr lParam);

        private IntPtr hookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && !OnMessage((int)wParam, lParam))
                return (IntPtr)1;
            return CallNextHookEx(hookHandle, nCode, wParam, lParam);
        }
    }
}
