/*
 * Keeps a one-line edit buffer with a caret index and a first-shown index, and draws only the text
 * from firstShown onward. Key and character input edit the text and move the caret, then ShowCaret
 * slides firstShown until the caret fits in the padded text area, measured in the control's font.
 * Render calls ShowCaret again before drawing, so a later change of size or font is caught on the
 * next frame. User edits call OnLuaChanged, while setting Text or MaxLength from code does not.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    /// <summary>
    /// A one-line text field. While it has focus, typed characters go in at the caret, and
    /// Backspace, Delete, the arrows, Home and End edit; each typed character raises KeyPressed,
    /// and each change by the user raises Changed. A controller button while it has focus raises
    /// ControllerPressed.
    /// </summary>
    public class Textbox : ControlChanged
    {
        public const int MainElement = 0;
        /// <summary>
        /// Pixels kept free on the left and right of the text. A box 100 wide leaves 92 for text.
        /// </summary>
        const int Border = 4;

        string text = string.Empty;
        /// <summary>
        /// The caret is an index from 0 to text.Length, and typed characters go in there. After
        /// ShowCaret, firstShown is never above it.
        /// </summary>
        int caret;
        int firstShown;
        int maxLength;

        public Textbox(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.EditBox;
        }

        /// <summary>Free text that scripts keep with the box.</summary>
        public string Tag;

        public string LuaKeyPressedEvent { get; set; }

        public string LuaControllerPressed { get; set; }

        public event EventHandler KeyPressed;
        public event EventHandler ControllerPressed;

        /// <summary>Setting it puts the caret at the end and raises no events.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                // Null becomes empty, so Length and Substring elsewhere never meet null.
                text = value ?? string.Empty;
                // For example, with maxLength 5, "abcdefg" becomes "abcde" and the caret goes to
                // 5.
                if (maxLength > 0 && text.Length > maxLength)
                    text = text.Substring(0, maxLength);
                caret = text.Length;
                firstShown = 0;
            }
        }

        /// <summary>The most characters the box takes; 0 for no limit. A shorter limit cuts the text.</summary>
        public int MaxLength
        {
            get { return maxLength; }
            set
            {
                maxLength = Math.Max(0, value);
                if (maxLength > 0 && text.Length > maxLength)
                    Text = text.Substring(0, maxLength);
            }
        }

        Rectangle TextRectangle
        {
            // Clamped at 0 so that a box narrower than both borders doesn't give a negative width.
            get { return new Rectangle(boundingBox.X + Border, boundingBox.Y, Math.Max(0, boundingBox.Width - 2 * Border), boundingBox.Height); }
        }

        int TextWidth(string s)
        {
            int node = TextFontNode;
            // A node of -1, or a node without a font, measures everything as 0 wide.
            if (node < 0)
                return 0;
            DialogResourceManager manager = DialogResourceManager.GetGlobalInstance();
            Microsoft.DirectX.Direct3D.Font font = manager.GetFontNode(node).Font;
            return font == null ? 0 : font.MeasureString(manager.Sprite, s, DrawTextFormat.Left, fontColor).Width;
        }

        /// <summary>Moves the start of the shown text so the caret stays inside the box.</summary>
        void ShowCaret()
        {
            if (caret < firstShown)
                firstShown = caret;
            int width = TextRectangle.Width;
            // Drops characters on the left until the span from firstShown to the caret fits. With
            // 10-pixel characters, a width of 92 and the caret at 12, it stops at firstShown 3,
            // where the span is 90 wide.
            while (firstShown < caret && TextWidth(text.Substring(firstShown, caret - firstShown)) > width)
                firstShown++;
        }

        #region Input

        public override bool OnMouseDown(MouseEventArgs e)
        {
            bool handled = false;
            if (Enabled && boundingBox.Contains(e.Location))
            {
                Dialog.RequestFocus(this);
                Element element = this[MainElement];
                int node = TextFontNode;
                if (element != null && node >= 0 && parentDialog != null)
                    caret = firstShown + parentDialog.GetFontIndexFromLocation(e.X - TextRectangle.X, node, text.Substring(firstShown), fontColor, element);
                handled = true;
            }
            return LuaMouseDownEvent(e) || handled;
        }

        /// <summary>Keys that type or edit; with focus, the box keeps them from hot keys.</summary>
        static bool IsTypingKey(Keys key)
        {
            // These are ranges of the Keys enum values, so the numeric order of the enum decides
            // what counts.
            return (key >= Keys.A && key <= Keys.Z) || (key >= Keys.D0 && key <= Keys.D9) || (key >= Keys.NumPad0 && key <= Keys.Divide)
                || (key >= Keys.OemSemicolon && key <= Keys.OemBackslash) || key == Keys.Space || key == Keys.Back;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (!Enabled || !hasFocus)
                return false;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    caret = Math.Max(0, caret - 1);
                    break;
                case Keys.Right:
                    caret = Math.Min(text.Length, caret + 1);
                    break;
                case Keys.Home:
                    caret = 0;
                    break;
                case Keys.End:
                    caret = text.Length;
                    break;
                case Keys.Delete:
                    // Delete at the end of the text changes nothing and raises nothing.
                    if (caret < text.Length)
                    {
                        text = text.Remove(caret, 1);
                        OnLuaChanged();
                    }
                    break;
                default:
                    // A typing key without Ctrl or Alt is claimed here so it doesn't work a hot
                    // key. Its character arrives later through OnKeyPress.
                    return IsTypingKey(e.KeyCode) && !e.Control && !e.Alt;
            }
            ShowCaret();
            return true;
        }

        public override bool OnKeyPress(KeyPressEventArgs e)
        {
            if (!Enabled || !hasFocus)
                return false;
            char c = e.KeyChar;
            bool changed = false;
            // Backspace comes in here as '\b'. OnKeyDown only claims Keys.Back.
            if (c == '\b')
            {
                if (caret > 0)
                {
                    text = text.Remove(caret - 1, 1);
                    caret--;
                    changed = true;
                }
            }
            else if (!char.IsControl(c) && (maxLength == 0 || text.Length < maxLength))
            {
                text = text.Insert(caret, c.ToString());
                caret++;
                changed = true;
            }
            ShowCaret();
            if (changed)
                OnLuaChanged();
            // This runs for every character, even one that changed nothing.
            RaiseOrRun(KeyPressed, e, LuaKeyPressedEvent, Args.KeyPress(this, e));
            e.Handled = true;
            return true;
        }

        /// <summary>A controller button while the box has focus: raises ControllerPressed.</summary>
        public override bool HandleKeyboard(NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
        {
            // The message and its parameters are not looked at.
            return RaiseOrRun(ControllerPressed, EventArgs.Empty, LuaControllerPressed, Args.Basic(this));
        }

        #endregion

        /// <summary>The box, the shown part of the text and, with focus, a blinking caret.</summary>
        public override void Render(Device device, float elapsedTime)
        {
            ControlState state = CurrentState;
            Element main = BlendedElement(MainElement, state, elapsedTime);
            // Without the main element nothing is drawn, not even the caret.
            if (main == null)
                return;
            parentDialog.DrawSprite(main, boundingBox);

            ShowCaret();
            Rectangle area = TextRectangle;
            DrawLine(text.Substring(firstShown), main, area, state);

            // The parity of TickCount / 500 shows the caret for 500 ms, then hides it for 500 ms.
            if (hasFocus && (Environment.TickCount / 500) % 2 == 0)
            {
                int x = area.X + TextWidth(text.Substring(firstShown, caret - firstShown));
                // The caret is 2 pixels wide, no taller than the area, and centred in it. An area
                // 30 high with a line height of 20 gives a top offset of 5.
                int height = Math.Min(area.Height, LineHeight);
                Rectangle caretBox = new Rectangle(x, area.Y + (area.Height - height) / 2, 2, height);
                parentDialog.DrawRectangle(caretBox, ColorValue.FromArgb(TextColor(state, main)));
            }
        }

        public override void Dispose()
        {
            KeyPressed = null;
            ControllerPressed = null;
            base.Dispose();
        }
    }
}
