// Stand-in for Managed DirectX 9's DirectInput keyboard state (namespace Microsoft.DirectX.DirectInput).
// No input device can be read here: the engine builds the state from the keys its game window reports.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    /// <summary>Keyboard keys, numbered by their keyboard scan codes.</summary>
    public enum Key
    {
        Escape = 0x01,
        D1 = 0x02, D2 = 0x03, D3 = 0x04, D4 = 0x05, D5 = 0x06, D6 = 0x07, D7 = 0x08, D8 = 0x09, D9 = 0x0A, D0 = 0x0B,
        Minus = 0x0C, Equals = 0x0D, BackSpace = 0x0E, Tab = 0x0F,
        Q = 0x10, W = 0x11, E = 0x12, R = 0x13, T = 0x14, Y = 0x15, U = 0x16, I = 0x17, O = 0x18, P = 0x19,
        LeftBracket = 0x1A, RightBracket = 0x1B, Return = 0x1C, LeftControl = 0x1D,
        A = 0x1E, S = 0x1F, D = 0x20, F = 0x21, G = 0x22, H = 0x23, J = 0x24, K = 0x25, L = 0x26,
        SemiColon = 0x27, Apostrophe = 0x28, Grave = 0x29, LeftShift = 0x2A, BackSlash = 0x2B,
        Z = 0x2C, X = 0x2D, C = 0x2E, V = 0x2F, B = 0x30, N = 0x31, M = 0x32,
        Comma = 0x33, Period = 0x34, Slash = 0x35, RightShift = 0x36, Multiply = 0x37, LeftAlt = 0x38, Space = 0x39,
        CapsLock = 0x3A,
        F1 = 0x3B, F2 = 0x3C, F3 = 0x3D, F4 = 0x3E, F5 = 0x3F, F6 = 0x40, F7 = 0x41, F8 = 0x42, F9 = 0x43, F10 = 0x44,
        NumLock = 0x45, Scroll = 0x46,
        NumPad7 = 0x47, NumPad8 = 0x48, NumPad9 = 0x49, Subtract = 0x4A, NumPad4 = 0x4B, NumPad5 = 0x4C, NumPad6 = 0x4D,
        Add = 0x4E, NumPad1 = 0x4F, NumPad2 = 0x50, NumPad3 = 0x51, NumPad0 = 0x52, Decimal = 0x53,
        F11 = 0x57, F12 = 0x58,
        NumPadEnter = 0x9C, RightControl = 0x9D, Divide = 0xB5, RightAlt = 0xB8, Pause = 0xC5,
        Home = 0xC7, UpArrow = 0xC8, PageUp = 0xC9, LeftArrow = 0xCB, RightArrow = 0xCD, End = 0xCF,
        DownArrow = 0xD0, PageDown = 0xD1, Insert = 0xD2, Delete = 0xD3,
        LeftWindows = 0xDB, RightWindows = 0xDC, Apps = 0xDD
    }

    /// <summary>Which keys were down when the state was taken.</summary>
    public class KeyboardState
    {
        readonly bool[] down = new bool[256];

        public KeyboardState(IEnumerable<Key> pressedKeys)
        {
            foreach (Key key in pressedKeys)
                down[(int)key & 0xFF] = true;
        }

        /// <summary>The state for the given window keys; keys that have no Key of their own are left out.</summary>
        public KeyboardState(IEnumerable<Keys> pressedKeys)
        {
            foreach (Keys windowKey in pressedKeys)
            {
                Key key;
                if (TryFromWindowKey(windowKey, out key))
                    down[(int)key] = true;
            }
        }

        public bool this[Key key]
        {
            get { int code = (int)key; return code >= 0 && code < down.Length && down[code]; }
        }

        static bool TryFromWindowKey(Keys windowKey, out Key key)
        {
            switch (windowKey & Keys.KeyCode)
            {
                case Keys.Up: key = Key.UpArrow; return true;
                case Keys.Down: key = Key.DownArrow; return true;
                case Keys.Left: key = Key.LeftArrow; return true;
                case Keys.Right: key = Key.RightArrow; return true;
                case Keys.Enter: key = Key.Return; return true;
                case Keys.Back: key = Key.BackSpace; return true;
                case Keys.PageUp: key = Key.PageUp; return true;
                case Keys.PageDown: key = Key.PageDown; return true;
                case Keys.CapsLock: key = Key.CapsLock; return true;
                // The window gives the generic Shift, Control and Alt codes for either side, and
                // these count as the left key, so a right key pressed alone reads as left here;
                // DirectInput tells the two sides apart.
                case Keys.ShiftKey: case Keys.LShiftKey: key = Key.LeftShift; return true;
                case Keys.RShiftKey: key = Key.RightShift; return true;
                case Keys.ControlKey: case Keys.LControlKey: key = Key.LeftControl; return true;
                case Keys.RControlKey: key = Key.RightControl; return true;
                case Keys.Menu: case Keys.LMenu: key = Key.LeftAlt; return true;
                case Keys.RMenu: key = Key.RightAlt; return true;
                case Keys.LWin: key = Key.LeftWindows; return true;
                case Keys.RWin: key = Key.RightWindows; return true;
                case Keys.OemMinus: key = Key.Minus; return true;
                case Keys.Oemplus: key = Key.Equals; return true;
                case Keys.OemOpenBrackets: key = Key.LeftBracket; return true;
                case Keys.OemCloseBrackets: key = Key.RightBracket; return true;
                case Keys.OemSemicolon: key = Key.SemiColon; return true;
                case Keys.OemQuotes: key = Key.Apostrophe; return true;
                case Keys.Oemtilde: key = Key.Grave; return true;
                case Keys.OemBackslash: case Keys.OemPipe: key = Key.BackSlash; return true;
                case Keys.Oemcomma: key = Key.Comma; return true;
                case Keys.OemPeriod: key = Key.Period; return true;
                case Keys.OemQuestion: key = Key.Slash; return true;
            }
            // Letters, digits, function keys, the number pad and the rest share their names.
            string name = (windowKey & Keys.KeyCode).ToString();
            if (Enum.IsDefined(typeof(Key), name))
            {
                key = (Key)Enum.Parse(typeof(Key), name);
                return true;
            }
            key = 0;
            return false;
        }
    }
}
