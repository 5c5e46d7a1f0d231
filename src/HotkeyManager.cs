using System.Windows.Forms;

namespace MHook
{
    /// <summary>
    /// Hotkey modifiers. Their values are those of the matching Keys modifiers, so a keyboard
    /// hotkey's value is the number of its Keys combination.
    /// </summary>
    public enum HKMOD : uint
    {
        SHIFT = Keys.Shift,
        CTRL = Keys.Control,
        ALT = Keys.Alt,
        WIN = 0x80000
    }

    /// <summary>
    /// Mouse hotkey keys, valued above every keyboard key code. X buttons count up from XBUT1.
    /// </summary>
    public enum HKMOUSE : uint
    {
        MOUSE = 0x100,
        LEFT,
        RIGHT,
        MIDDLE,
        SCROLLUP,
        SCROLLDOWN,
        MOUSEX010 = MOUSE + 0x10,
        XBUT1
    }

    public static class HotkeyManager
    {
        /// <summary>
        /// Gets the modifier of a Shift, Control, Alt or Windows key code, or 0 for any other key.
        /// </summary>
        public static HKMOD checkModifiers(uint key)
        {
            switch ((Keys)key)
            {
                case Keys.ShiftKey:
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                    return HKMOD.SHIFT;
                case Keys.ControlKey:
                case Keys.LControlKey:
                case Keys.RControlKey:
                    return HKMOD.CTRL;
                case Keys.Menu:
                case Keys.LMenu:
                case Keys.RMenu:
                    return HKMOD.ALT;
                case Keys.LWin:
                case Keys.RWin:
                    return HKMOD.WIN;
            }
            return 0;
        }
    }
}
