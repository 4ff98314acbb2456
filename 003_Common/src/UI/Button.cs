using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    /// <summary>
    /// A push button with a text and an optional picture. A press and release on it, its key
    /// while it has focus, or its hot key clicks it: Click, ButtonUp and then the mouse-up script
    /// (where UIScripted keeps the click script).
    /// </summary>
    public class Button : ControlChanged
    {
        public const int FaceElement = 0;

        /// <summary>The control a mouse button or key holds down; one for every dialog.</summary>
        public static Control isPressed;

        protected string textData = string.Empty;
        Size imageBox;

        public Button(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.Button;
            HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Center;
            VerticalAlignment = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
        }

        public event EventHandler Click;
        public event EventHandler ButtonDown;

        /// <summary>A picture drawn in the middle of the button; the button owns it.</summary>
        public Texture PictureTexture { get; set; }

        /// <summary>The part of PictureTexture shown, in texture pixels.</summary>
        public Rectangle PictureUVW { get; set; }

        public string Text
        {
            get { return textData; }
            set { SetText(value); }
        }

        /// <summary>Sets the text through the language table; "&lt;br&gt;" starts a new line.</summary>
        public void SetText(string text)
        {
            string s = text ?? string.Empty;
            if (Engine.Language != null && Engine.Language.lang != null)
                s = Engine.Language.lang.GetString(s) ?? s;
            textData = s.Replace("<br>", Environment.NewLine);
        }

        public string GetTextCopy()
        {
            return textData;
        }

        /// <summary>The size the picture is drawn at; 0 by 0 draws it at the size of PictureUVW.</summary>
        public void setImageBox(int width, int height)
        {
            imageBox = new Size(width, height);
        }

        public void DisposeImage()
        {
            if (PictureTexture != null)
                PictureTexture.Dispose();
            PictureTexture = null;
        }

        protected override bool IsPressed
        {
            get { return isPressed == this; }
        }

        #region Drawing

        Rectangle ImageRectangle(Rectangle box)
        {
            Size size = imageBox.Width > 0 && imageBox.Height > 0 ? imageBox : PictureUVW.Size;
            return new Rectangle(box.X + (box.Width - size.Width) / 2, box.Y + (box.Height - size.Height) / 2, size.Width, size.Height);
        }

        /// <summary>The face, the picture, then the text (with the hot key when the dialog shows them).</summary>
        public override void Render(Device device, float elapsedTime)
        {
            ControlState state = CurrentState;
            Element face = BlendedElement(FaceElement, state, elapsedTime);
            if (face == null)
                return;

            Rectangle box = boundingBox;
            if (state == ControlState.Pressed)
                box.Offset(1, 1);
            parentDialog.DrawSprite(face, box);
            if (PictureTexture != null)
                parentDialog.DrawSprite(PictureTexture, PictureUVW, ImageRectangle(box));

            face.textFormat = AlignmentFormat;
            string text = textData;
            if (parentDialog.ShowHotKeys && HotKey != Keys.None)
                text += " (" + HotKey + ")";
            DrawLine(text, face, box, state);
        }

        #endregion

        #region Clicking

        /// <summary>The button was clicked: raises Click.</summary>
        protected virtual void OnClicked()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        protected void RaiseDown(EventArgs e)
        {
            if (ButtonDown != null)
                ButtonDown(this, e);
        }

        /// <summary>A whole click: Click, ButtonUp, then the mouse-up script.</summary>
        void Activate(MouseEventArgs e)
        {
            OnClicked();
            RaiseUpEvent(this, true);
            LuaMouseUpEvent(e);
        }

        bool TakesButton(MouseButtons button)
        {
            return EventMouseButton == MouseButtons.None || button == EventMouseButton;
        }

        public override bool OnMouseDown(MouseEventArgs e)
        {
            bool pressed = false;
            if (Enabled && TakesButton(e.Button))
            {
                isPressed = this;
                pressed = true;
                if (!hasFocus && parentDialog != null && parentDialog.IsUsingKeyboard)
                    Dialog.RequestFocus(this);
                RaiseDown(e);
            }
            return LuaMouseDownEvent(e) || pressed;
        }

        /// <summary>A release ends a press; on the button it is a click.</summary>
        public override bool OnMouseUp(MouseEventArgs e)
        {
            if (isPressed != this || !TakesButton(e.Button))
                return false;
            isPressed = null;
            if (ContainsPoint(e.Location))
                Activate(e);
            return true;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (!Enabled || e.KeyCode != EventKeyboardKey)
                return false;
            if (isPressed != this)
            {
                isPressed = this;
                RaiseDown(e);
            }
            return true;
        }

        public override bool OnKeyUp(KeyEventArgs e)
        {
            if (isPressed != this || e.KeyCode != EventKeyboardKey)
                return false;
            isPressed = null;
            Activate(CentreArgs(false));
            return true;
        }

        /// <summary>The hot key presses the button: its script, then as a mouse press.</summary>
        public override void LuaHotKeyDownEvent()
        {
            base.LuaHotKeyDownEvent();
            if (!Enabled)
                return;
            isPressed = this;
            OnButtonDown();
        }

        /// <summary>The hot key's release: its script, then a click.</summary>
        public override void LuaHotKeyUpEvent()
        {
            base.LuaHotKeyUpEvent();
            if (isPressed == this)
                isPressed = null;
            if (Enabled)
                Activate(CentreArgs(false));
        }

        #endregion

        #region Events raised by scripts

        public void OnMouseEnter()
        {
            OnMouseEnter(CentreArgs(false));
        }

        public void OnMouseExit()
        {
            OnMouseLeave(CentreArgs(false));
        }

        public void OnMouseMove()
        {
            OnMouseMove(CentreArgs(true));
        }

        /// <summary>As a press: ButtonDown, then the mouse-down script.</summary>
        public virtual void OnButtonDown()
        {
            RaiseDown(EventArgs.Empty);
            LuaMouseDownEvent(CentreArgs(false));
        }

        /// <summary>As a click.</summary>
        public virtual void OnButtonUp()
        {
            Activate(CentreArgs(false));
        }

        #endregion

        public override void Dispose()
        {
            if (isPressed == this)
                isPressed = null;
            Click = null;
            ButtonDown = null;
            DisposeImage();
            base.Dispose();
        }
    }
}
