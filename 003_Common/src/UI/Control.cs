using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    /// <summary>
    /// Base of the dialog and of every control on it: identity, bounds, focus, the style elements
    /// the control draws with, the input handlers and the Lua scripts of its mouse events. A
    /// control's bounds are in its dialog's content coordinates: (0, 0) is the top-left corner
    /// below the caption.
    /// </summary>
    public class Control : IDisposable
    {
        protected Dialog parentDialog;
        protected ControlType controlType;
        /// <summary>The control's own copies of its elements, by element index.</summary>
        protected ArrayList elementList = new ArrayList();
        protected bool hasFocus;
        protected bool isMouseOver;

        /// <summary>Position and size; a field, so callers can change the location in place.</summary>
        public Rectangle boundingBox;
        /// <summary>The control's position in its dialog's control list (Tab order).</summary>
        public uint index;
        /// <summary>Tab on a dialog with no focused control focuses the first default control.</summary>
        public bool isDefault;

        public Control()
        {
            Enabled = true;
            Visible = true;
            EventMouseButton = MouseButtons.None;
            EventKeyboardKey = Keys.Space;
        }

        public Control(Dialog parent)
            : this()
        {
            parentDialog = parent;
        }

        #region Identity

        public int ID { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        /// <summary>The dialog holding the control; null for a dialog.</summary>
        public Dialog Parent
        {
            get { return parentDialog; }
        }

        public ControlType ControlType
        {
            get { return controlType; }
        }

        #endregion

        #region Layout

        public virtual Point Location
        {
            get { return boundingBox.Location; }
            set { SetLocation(value.X, value.Y); }
        }

        public virtual Size Size
        {
            get { return boundingBox.Size; }
            set { SetSize(value.Width, value.Height); }
        }

        /// <summary>SetSize never makes the control smaller than this.</summary>
        public virtual Size MinSize
        {
            get { return new Size(0, 0); }
        }

        public virtual void SetLocation(int x, int y)
        {
            boundingBox.X = x;
            boundingBox.Y = y;
        }

        public virtual void SetSize(int w, int h)
        {
            boundingBox.Width = Math.Max(w, MinSize.Width);
            boundingBox.Height = Math.Max(h, MinSize.Height);
        }

        public virtual bool ContainsPoint(Point pt)
        {
            return boundingBox.Contains(pt);
        }

        /// <summary>Where the control's content (its text) sits in its box, top to bottom.</summary>
        public System.Windows.Forms.VisualStyles.VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>Where the control's content (its text) sits in its box, left to right.</summary>
        public System.Windows.Forms.HorizontalAlignment HorizontalAlignment { get; set; }

        #endregion

        #region Navigation

        /// <summary>The slot the game pad or arrow keys select (FrmMain.UpdateGUI).</summary>
        public uint NavigationIndex { get; set; }

        /// <summary>True: navigation passes over the control.</summary>
        public bool NavigationStop { get; set; }

        /// <summary>The mouse button the control reacts to; None takes any button.</summary>
        public MouseButtons EventMouseButton { get; set; }

        /// <summary>The key that presses the control while it has focus.</summary>
        public Keys EventKeyboardKey { get; set; }

        #endregion

        #region Focus

        public virtual bool CanHaveFocus
        {
            get { return Visible && Enabled; }
        }

        public virtual void OnFocusIn()
        {
            hasFocus = true;
        }

        public virtual void OnFocusOut()
        {
            hasFocus = false;
        }

        #endregion

        #region Elements

        /// <summary>
        /// Element of the given index. Setting one stores a copy, growing the list as needed, so
        /// a control never changes the style's default element it was given.
        /// </summary>
        public Element this[uint elementIndex]
        {
            get
            {
                return elementIndex < elementList.Count ? (Element)elementList[(int)elementIndex] : null;
            }
            set
            {
                while (elementList.Count <= elementIndex)
                    elementList.Add(null);
                elementList[(int)elementIndex] = value == null ? null : value.Clone();
            }
        }

        /// <summary>
        /// The state the control shows now: hidden, disabled, pressed, under the mouse, focused
        /// or normal, in that order.
        /// </summary>
        protected virtual ControlState CurrentState
        {
            get
            {
                if (!Visible)
                    return ControlState.Hidden;
                if (!Enabled)
                    return ControlState.Disabled;
                if (IsPressed)
                    return ControlState.Pressed;
                if (isMouseOver)
                    return ControlState.MouseOver;
                if (hasFocus)
                    return ControlState.Focus;
                return ControlState.Normal;
            }
        }

        /// <summary>True while a mouse button or key holds the control down.</summary>
        protected virtual bool IsPressed
        {
            get { return false; }
        }

        /// <summary>Puts every element's colours straight at the current state, without fading.</summary>
        void SnapColors()
        {
            ControlState state = CurrentState;
            foreach (Element element in elementList)
            {
                if (element == null)
                    continue;
                element.TextureColor.Snap(state);
                element.FontColor.Snap(state);
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Draws element 0 over the control's box in the colour of the current state. Controls
        /// that show more override this; a control without elements draws nothing.
        /// </summary>
        public virtual void Render(Device device, float elapsedTime)
        {
            Element element = BlendedElement(0, CurrentState, elapsedTime);
            if (element != null)
                parentDialog.DrawSprite(element, boundingBox);
        }

        /// <summary>
        /// The element of that index with its colours blended towards the state for this frame;
        /// null when there is nothing to draw (no dialog, hidden outside the editor, no element).
        /// </summary>
        protected Element BlendedElement(uint index, ControlState state, float elapsedTime)
        {
            Element element = parentDialog == null || (!Visible && !App.ISEDITOR) ? null : this[index];
            if (element != null)
            {
                element.TextureColor.Blend(state, elapsedTime);
                element.FontColor.Blend(state, elapsedTime);
            }
            return element;
        }

        /// <summary>Forgets the mouse and shows the current state at once.</summary>
        public virtual void Refresh()
        {
            isMouseOver = false;
            SnapColors();
        }

        /// <summary>Runs once the dialog has given the control its default elements.</summary>
        public virtual void OnInitialize()
        {
            SnapColors();
        }

        public virtual void Dispose()
        {
            if (Dialog.controlFocus == this)
                Dialog.controlFocus = null;
            if (Dialog.controlMouseOver == this)
                Dialog.controlMouseOver = null;
            if (Dialog.controlMouseDown == this)
                Dialog.controlMouseDown = null;
            MouseDown = null;
            MouseUp = null;
            MouseMove = null;
            elementList.Clear();
        }

        #endregion

        #region Input

        public virtual bool OnMouseDown(MouseEventArgs e)
        {
            return LuaMouseDownEvent(e);
        }

        public virtual bool OnMouseUp(MouseEventArgs e)
        {
            return LuaMouseUpEvent(e);
        }

        public virtual bool OnMouseMove(MouseEventArgs e)
        {
            return LuaMouseMoveEvent(e);
        }

        public virtual bool OnMouseEnter(MouseEventArgs e)
        {
            isMouseOver = true;
            return LuaMouseEnterEvent(e);
        }

        public virtual bool OnMouseLeave(MouseEventArgs e)
        {
            isMouseOver = false;
            return LuaMouseLeaveEvent(e);
        }

        /// <summary>A control that does not scroll leaves the wheel to its dialog.</summary>
        public virtual bool OnMouseWheel(MouseEventArgs e)
        {
            return false;
        }

        /// <summary>A control without keys of its own leaves them to its dialog.</summary>
        public virtual bool OnKeyDown(KeyEventArgs e)
        {
            return false;
        }

        public virtual bool OnKeyUp(KeyEventArgs e)
        {
            return false;
        }

        public virtual bool OnKeyPress(KeyPressEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// A window message for the focused control while a controller button is down
        /// (Dialog.MessageProc). Keys reach controls through OnKeyDown, OnKeyUp and OnKeyPress,
        /// so a control without a use for the controller leaves the message alone.
        /// </summary>
        public virtual bool HandleKeyboard(NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
        {
            return false;
        }

        #endregion

        #region Lua events

        public string LuaMouseUp { get; set; }
        public string LuaMouseDown { get; set; }
        public string LuaMouseMove { get; set; }
        public string LuaMouseEnter { get; set; }
        public string LuaMouseLeave { get; set; }

        public event EventHandler MouseUp;
        public event EventHandler MouseMove;
        public event EventHandler MouseDown;

        /// <summary>
        /// Runs a stored script once, after the Lua set-up text of the event. False when no
        /// script is stored.
        /// </summary>
        protected bool RunLua(string script, string setUp)
        {
            if (string.IsNullOrEmpty(script))
                return false;
            Engine.Scripting.DoString(setUp + script);
            return true;
        }

        /// <summary>
        /// Raises the event; whoever listens runs the script (UIScripted hooks one when it
        /// stores a script). With no listener the control runs its stored script itself, so each
        /// script runs once either way. False when neither exists.
        /// </summary>
        protected bool RaiseOrRun(EventHandler handler, EventArgs e, string script, string setUp)
        {
            if (handler != null)
            {
                handler(this, e);
                return true;
            }
            return RunLua(script, setUp);
        }

        public bool LuaMouseDownEvent(MouseEventArgs e)
        {
            return RaiseOrRun(MouseDown, e, LuaMouseDown, Args.Mouse(this, e));
        }

        public bool LuaMouseUpEvent(MouseEventArgs e)
        {
            return RaiseOrRun(MouseUp, e, LuaMouseUp, Args.Mouse(this, e));
        }

        public bool LuaMouseMoveEvent(MouseEventArgs e)
        {
            return RaiseOrRun(MouseMove, e, LuaMouseMove, Args.Mouse(this, e));
        }

        /// <summary>Enter and leave scripts have no event: the control runs them.</summary>
        public bool LuaMouseEnterEvent(MouseEventArgs e)
        {
            return RunLua(LuaMouseEnter, Args.Mouse(this, e));
        }

        public bool LuaMouseLeaveEvent(MouseEventArgs e)
        {
            return RunLua(LuaMouseLeave, Args.Mouse(this, e));
        }

        /// <summary>Mouse arguments at the middle of the control, for events raised by a script.</summary>
        protected MouseEventArgs CentreArgs(bool controlRelative)
        {
            int x = boundingBox.Width / 2, y = boundingBox.Height / 2;
            if (!controlRelative)
            {
                x += boundingBox.X;
                y += boundingBox.Y;
            }
            return new MouseEventArgs(MouseButtons.None, 0, x, y, 0);
        }

        #endregion
    }
}
