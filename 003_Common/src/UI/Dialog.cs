/*
 * A Direct3D dialog window that owns a list of child controls, paints a four-corner gradient
 * background and a flat header strip, and then renders its children and a caption through the
 * shared sprite and fonts of DialogResourceManager. The fields holding the focused, hovered and
 * pressed controls are static, so all dialogs share them, and focus cycling walks from dialog to
 * dialog through the nextDialog/prevDialog ring. Mouse, keyboard and controller input arrive
 * through the overrides and MessageProc, which offer each event first to the focused or hovered
 * control, then to hotkey controls, and finally to a Lua script string run by Engine.Scripting.
 * Every drawing helper turns a dialog-relative rectangle into screen space by adding Bounds and,
 * when a caption exists, CaptionHeight. Controls must enter through AddControl, which stamps each
 * one with its list index and default elements before it is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing.Design;
using DRALETEC;
using GlobalizedPropertyGrid;
using Common.UI.Containers;
using Common.Setting;
using Common;
using Common.UI;

namespace Common.UI
{
    public partial class Dialog : Common.UI.Control
    {
        #region Constants

        /// <summary>
        /// One notch of a Windows mouse wheel reports a delta of this size.
        /// </summary>
        public const int WheelDelta = 120;

        #endregion

        #region Dialog System Settings

        /// <summary>
        /// Backing field for Fullscreen; it only records the flag, and the setter does the layout
        /// work.
        /// </summary>
        bool fullscreen;
        /// <summary>
        /// Candidate ID that NextID moves forward past IDs already taken; it only ever grows.
        /// </summary>
        int nextID;

        /// <summary>
        /// Static, so one focused control exists across every dialog; code checks
        /// controlFocus.Parent == this before treating it as this dialog's own.
        /// </summary>
        public static Common.UI.Control controlFocus;     // The control which has focus
        /// <summary>
        /// Static and shared; the input handlers drop it once it becomes disabled or hidden, and
        /// Refresh and RemoveAllControls clear it.
        /// </summary>
        public static Common.UI.Control controlMouseOver; // The control which is hovered over
        /// <summary>
        /// Set together with controlMouseOver when declareControl sees the pointer enter a new
        /// control, and cleared by Refresh and when the pointer is over no enabled control.
        /// </summary>
        public static Common.UI.Control controlMouseDown;
        /// <summary>
        /// Shared by all dialogs and set only through SetRefreshTime; while it stays at its default
        /// of 0, the constructor's value of 1 for timeLastRefresh means no render ever refreshes.
        /// </summary>
        static double timeRefresh; // The refresh time
        /// <summary>
        /// A render refreshes only while this is below timeRefresh, and each refresh stores
        /// FrameworkTimer.GetTime(). Example: with timeRefresh 5, a render at timer time 3
        /// refreshes and stores 3, so the next render refreshes again; once a stored time reaches
        /// 5, no later render refreshes.
        /// </summary>
        double timeLastRefresh = -1; // The last time refreshed
        /// <summary>
        /// Child controls in draw order: index 0 is drawn first, and GetControlAtPoint tests the
        /// last entry first. Each control's index field is set from this list's count when it is
        /// initialized.
        /// </summary>
        public System.Collections.ArrayList controlList = new ArrayList();
        
        /// <summary>
        /// Maps a dialog font slot to an index in the global DialogResourceManager font table;
        /// slots that SetFont has not filled hold -1.
        /// </summary>
        ArrayList fontList = new ArrayList();
        /// <summary>
        /// When true, starting a header drag also moves the player's backpack entries whose
        /// DialogID equals this dialog's ID to the end of the backpack container.
        /// </summary>
        public bool IsHandled;
        /// <summary>
        /// Framework passed to the constructor, exposed through the Framework property and used by
        /// DrawRectangle for the device.
        /// </summary>
        Framework parent;

        /// <summary>
        /// Written by OnKeyDown before any handler runs, together with LastKeyPressedNumber.
        /// </summary>
        public string LastKeyPressedString;
        public int LastKeyPressedNumber;
        public string LastControllerButtonPressed;
        public int SelectedID;
   
        #endregion

        #region Dialog System Members

        /// <summary>
        /// Four pre-transformed screen-space corners of the background, rebuilt by UpdateVertices
        /// whenever bounds or colors change and drawn as a two-triangle fan.
        /// </summary>
        private Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] vertices = null;
        /// <summary>
        /// Same shape as vertices but covering only the top CaptionHeight pixels, in headerColor.
        /// </summary>
        private Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] headerVertices = null;

        /// <summary>
        /// ARGB value used for caption text by DrawCaptionText; CaptionFontColor converts to and
        /// from it.
        /// </summary>
        public int captionColor;
        /// <summary>
        /// Index into the global font table for the caption font, set by SetFont(name, size, bold,
        /// italic) and read by the font property and DrawCaptionText.
        /// </summary>
        int CaptonFontNode;

        /// <summary>
        /// Each corner color tints one background vertex, so differing colors blend into a gradient
        /// across the quad.
        /// </summary>
        Color topLeftColor;
        Color topRightColor;
        Color bottomLeftColor;
        Color bottomRightColor;
        Color headerColor;

        /*
         * Circular dialog chain used when cycling focus.
         * */
        Dialog nextDialog = null;
        /// <summary>
        /// The constructor points both links at this dialog, so a lone dialog forms a ring of one.
        /// </summary>
        Dialog prevDialog = null;

        bool usingNonUserEvents; // Are we using soft user events

        /// <summary>
        /// Pointer position when a header drag started; OnMouseMove moves the dialog by the
        /// pointer's offset from this point.
        /// </summary>
        int offGrabX;
        int offGrabY;
        /// <summary>
        /// Set by headerMouseDown and cleared by OnMouseUp; while set, ContainsPoint reports every
        /// point as inside.
        /// </summary>
        bool isDragging;

        #endregion

        #region Public Properties

        [GlobalizedCategory("Interface")]
        public bool IsUsingXboxControl { get; set; }

        /// <summary>
        /// Gates all three keyboard handlers, and OnCycleFocus only moves focus to controls whose
        /// dialog has it set; the constructor leaves it false.
        /// </summary>
        [GlobalizedCategory("Interface")]
        public bool IsUsingKeyboard { get; set; }

        /// <summary>
        /// Gates the wheel, enter, leave, up and down mouse handlers; OnMouseMove does not check
        /// it. The constructor sets it to true.
        /// </summary>
        [GlobalizedCategory("Interface")]
        public bool IsUsingMouse { get; set; }

        [GlobalizedCategory("Interface")]
        public bool ShowHotKeys { get; set; }

        /// <summary>
        /// OnMouseMove moves the dialog only while this and isDragging are both true; setting
        /// Fullscreen to true clears it.
        /// </summary>
        [GlobalizedCategory("Interface")]
        public bool AllowMove { get; set; }

        /// <summary>
        /// When false, a main render pass outside the editor skips this dialog, and OnMouseDown and
        /// OnMouseUp return false at once.
        /// </summary>
        [GlobalizedCategory("Interface")]
        public bool CanRender { get; set; }

        /// <summary>
        /// When true, grabbing the header calls BringToFront so the dialog moves to the end of
        /// Engine.Interface.Dialogs.
        /// </summary>
        [GlobalizedCategory("Interface")]
        public bool SendToFront { get; set; }
        
        [GlobalizedCategory("Interface")]
        public bool AllowFocus { get; set; }

        #region Event Properties

        /// <summary>
        /// Lua source that LuaKeyDownEvent runs after a prefix built by Args.Key; null means no
        /// script.
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.Editor(typeof(DRALETEC.Common.UIEventWireUp), typeof(System.Drawing.Design.UITypeEditor))]
        public string LuaKeyDown { get; set; }

        /// <summary>
        /// Lua source that LuaKeyUpEvent runs after a prefix built by Args.Key; OnKeyUp runs it
        /// before the focused control sees the key.
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.Editor(typeof(DRALETEC.Common.UIEventWireUp), typeof(System.Drawing.Design.UITypeEditor))]
        public string LuaKeyUp { get; set; }

        /// <summary>
        /// Lua source that LuaKeyPressEvent runs after a prefix built by Args.KeyPress.
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.Editor(typeof(DRALETEC.Common.UIEventWireUp), typeof(System.Drawing.Design.UITypeEditor))]
        public string LuaKeyPress { get; set; }

        /// <summary>
        /// Run by OnMouseWheel after the Args.Mouse prefix, only when neither the focused nor the
        /// hovered control took the wheel event.
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.Editor(typeof(DRALETEC.Common.UIEventWireUp), typeof(System.Drawing.Design.UITypeEditor))]
        public string LuaMouseWheelEvent { get; set; }

        /// <summary>
        /// Run at the end of SetSize outside the editor when it is non-null and non-empty.
        /// </summary>
        [GlobalizedCategory("Events")]
        [System.ComponentModel.Editor(typeof(DRALETEC.Common.UIEventWireUp), typeof(System.Drawing.Design.UITypeEditor))]
        public string EventResize { get; set; }

        #endregion

        #region Layout

        /// <summary>
        /// The setter calls SetSize first, so the resize work and its vertex rebuild see the old
        /// location; assigning boundingBox then applies the new location too, and UpdateVertices
        /// rebuilds with the final rectangle.
        /// </summary>
        [GlobalizedCategory("Layout")]
        public Rectangle Bounds
        {
            get
            {
                return boundingBox;
            }
            set
            {
                SetSize(value.Width, value.Height);
                boundingBox = value;
                UpdateVertices();
            }
        }

        /// <summary>
        /// When true, the caption gains the suffix " (Minimized)" and MessageProc returns false for
        /// every message.
        /// </summary>
        [GlobalizedCategory("Layout")]
        public bool IsMinimized { get; set; }

        /// <summary>
        /// Setting true pins the dialog to the origin, stops it from being moved and sizes it to
        /// Engine.Framework.Window; setting false only clears the flag and leaves location and size
        /// as they are.
        /// </summary>
        [GlobalizedCategory("Layout")]
        public bool Fullscreen
        {
            get
            {
                return fullscreen;
            }
            set
            {
                if (value == true)
                {
                    Location = new Point(0, 0);
                    AllowMove = false;
                    Size = Engine.Framework.Window.Size;
                }
                fullscreen = value;
            }
        }

        #endregion

        #region Caption

        /// <summary>
        /// Looked up from the global resource manager on each access through CaptonFontNode, so the
        /// font properties below read and write the caption font.
        /// </summary>
        FontNode font
        {
            get
            {                
                return DialogResourceManager.GetGlobalInstance().GetFontNode(CaptonFontNode);
            }
        }

        /// <summary>
        /// Height in pixels of the header strip; the drawing helpers also shift every content
        /// rectangle down by this amount when it is above 0.
        /// </summary>
        int captionHeight;

        [GlobalizedCategory("Caption")]
        public int CaptionHeight
        {
            get
            {
                return captionHeight;
            }
            // Rebuilding is needed because the bottom edge of the header quad is Bounds.Y +
            // CaptionHeight.
            set
            {
                captionHeight = value;
                UpdateVertices();
            }
        }

        [GlobalizedCategory("Caption")]
        public string CaptionText { get; set; }

        [GlobalizedCategory("Caption")]
        public Color CaptionFontColor
        {
            get
            {
                return Color.FromArgb(captionColor);
            }
            set
            {
                captionColor = value.ToArgb();
            }
        }

        #endregion

        #region Font

        /// <summary>
        /// Each font setter calls SetFont with the current values of the other three settings,
        /// registers that combination with AddFont, and points CaptonFontNode at the index it
        /// returns.
        /// </summary>
        [GlobalizedCategory("Font")]
        [Editor("System.Drawing.Design.FontNameEditor, System.Drawing.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(System.Drawing.FontConverter.FontNameConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FontName
        {
            get
            {
                return font.FaceName;
            }
            set
            {
                SetFont(value, (uint)font.Font.Description.Height, FontBold, FontItalic);
            }
        }

        [GlobalizedCategory("Font")]
        public bool FontBold
        {
            // True only when the weight is exactly FontWeight.Bold.
            get
            {
                return (font.Weight == FontWeight.Bold);
            }
            set
            {
                SetFont(font.FaceName, (uint)font.Font.Description.Height, value, FontItalic);
            }
        }

        [GlobalizedCategory("Font")]
        public bool FontItalic
        {
            get
            {
                return font.Font.Description.IsItalic;
            }
            set
            {
                SetFont(font.FaceName, (uint)font.Font.Description.Height, FontBold, value);
            }
        }

        [GlobalizedCategory("Font")]
        public uint FontSize
        {
            // The size is the font description's Height, cast to uint.
            get
            {
                return (uint)font.Font.Description.Height;
            }
            set
            {
                SetFont(font.FaceName, value, FontBold, FontItalic);
            }
        }

        /// <summary>
        /// Bold maps to FontWeight.Bold and anything else to Normal. This overload changes only the
        /// caption font; the per-element slots in fontList are set by the other SetFont overload.
        /// </summary>
        public void SetFont(string name, uint size, bool bold, bool italic)
        {
            FontWeight weight;

            if (bold)
                weight = FontWeight.Bold;
            else
                weight = FontWeight.Normal;


            CaptonFontNode = DialogResourceManager.GetGlobalInstance().AddFont(name, size, weight, italic);
        }

        #endregion

        #region Header Colors

        [GlobalizedCategory("Caption")]
        public Color HeaderColor
        {
            get
            {
                return Color.FromArgb(headerColor.ToArgb());
            }
            // Rebuilds the vertices because all four header corners carry this color.
            set
            {
                headerColor = value;
                UpdateVertices();
            }
        }

        #endregion

        #region BackgroundColors

        [GlobalizedCategory("BackgroundColor")]
        public Color TopLeftColor
        {
            get
            {
                return Color.FromArgb(topLeftColor.ToArgb());
            }
            // Each corner setter rebuilds both quads, so SetBackgroundColors is cheaper when
            // changing all four.
            set
            {
                topLeftColor = value;
                UpdateVertices();
            }
        }

        [GlobalizedCategory("BackgroundColor")]
        public Color TopRightColor
        {
            get
            {
                return Color.FromArgb(topRightColor.ToArgb());
            }
            set
            {
                topRightColor = value;
                UpdateVertices();
            }
        }

        [GlobalizedCategory("BackgroundColor")]
        public Color BottomLeftColor
        {
            get
            {
                return Color.FromArgb(bottomLeftColor.ToArgb());
            }
            set
            {
                bottomLeftColor = value;
                UpdateVertices();
            }
        }

        [GlobalizedCategory("BackgroundColor")]
        public Color BottomRightColor
        {
            get
            {
                return Color.FromArgb(bottomRightColor.ToArgb());
            }
            set
            {
                bottomRightColor = value;
                UpdateVertices();
            }
        }

        [GlobalizedCategory("BackgroundColor")]
        public Color AllBGColor
        {
            // Returns the shared color only when all four corners have equal ARGB, else
            // Color.Transparent. Example: corners red, red, red, blue give Transparent.
            get
            {
                if (
                    bottomRightColor.ToArgb() == bottomLeftColor.ToArgb() &&
                    topRightColor.ToArgb() == TopLeftColor.ToArgb() &&
                    topRightColor.ToArgb() == bottomRightColor.ToArgb()
                    )
                    return Color.FromArgb(bottomRightColor.ToArgb());
                else
                    return Color.Transparent;
            }
            // Assigns one color to all four corners and rebuilds once.
            set
            {
                topLeftColor = topRightColor = bottomLeftColor = bottomRightColor = value;
                UpdateVertices();
            }
        }

        #endregion

        #region Browsable (False)

        [Browsable(false)]
        public int NextID
        {
            // Moves nextID past every ID used in controlList and returns it without reserving it,
            // so two reads before a control is added return the same value. Example: controls with
            // IDs 0, 1 and 3 and nextID 0 give 2.
            get
            {
                while (idIsUsed(nextID))
                {
                    nextID++;
                }
                return nextID;
            }
        }

        [Browsable(false)]
        public override Point Location
        {
            get
            {
                return Bounds.Location;
            }
            // Moves the bounding box directly, without SetSize, so children are not re-placed and
            // EventResize does not run.
            set
            {
                boundingBox.Location = value;
                UpdateVertices();
            }
        }

        [Browsable(false)]
        public override Size Size
        {
            get
            {
                return Bounds.Size;
            }
            // SetSize already rebuilds the vertices, so the second UpdateVertices call repeats
            // that work.
            set
            {
                SetSize(value.Width, value.Height);
                UpdateVertices();
            }
        }

        [Browsable(false)]
        public bool IsUsingNonUserEvents
        {
            get
            {
                return usingNonUserEvents;
            }
            set
            {
                usingNonUserEvents = value;
            }
        }

        [Browsable(false)]
        public Framework Framework { get { return parent; } }

        #endregion
        
        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Sets the defaults: a caption 18 pixels high, input by mouse, moving, rendering and
        /// bring-to-front on, and keyboard input off. The corner colors are default Color values
        /// whose ARGB is 0, so the background stays fully transparent until colors are set.
        /// CaptionHeight goes through its setter, so vertices exist from the start, built from the
        /// empty bounds.
        /// </summary>
        public Dialog(Framework framework)
        {
            parent = framework;

            IsMinimized = false;
            CaptionText = string.Empty;
            CaptionHeight = 18;
            Enabled = true;

            topLeftColor = bottomLeftColor = bottomRightColor = topRightColor = new Color();

            // With timeRefresh still 0, this value of 1 keeps OnRender from refreshing; see
            // timeLastRefresh.
            timeLastRefresh = 1f;
            AllowFocus = true;
            // A ring of one makes focus cycling wrap within this dialog until the links are
            // changed.
            nextDialog = prevDialog = this;

            usingNonUserEvents = false;
            IsUsingMouse = true;
            AllowMove = true;
            CanRender = true;
            SendToFront = true;
        }
        #endregion
        #region Methods
        
        /// <summary>
        /// Static, so the value applies to every dialog at once.
        /// </summary>
        public static void SetRefreshTime(float time)
        {
            timeRefresh = time;
        }

        #region Bounds

        /// <summary>
        /// Moves only the dialog; children keep their own locations, which the drawing helpers
        /// offset by Bounds.
        /// </summary>
        public override void SetLocation(int x, int y)
        {
            boundingBox.X = x; boundingBox.Y = y;
            UpdateVertices();
        }

        /// <summary>
        /// Returns "x,y", for example "100,50" for a dialog at (100, 50).
        /// </summary>
        public string GetLocation()
        {
            return Bounds.X + "," + Bounds.Y;
        }

        public string GetSize()
        {
            return boundingBox.Width + "," + boundingBox.Height;
        }

        #endregion

        /// <summary>
        /// Removing first keeps Engine.Interface.Dialogs free of a duplicate entry before this
        /// dialog is appended at the end.
        /// </summary>
        public void BringToFront()
        {
            Engine.Interface.Dialogs.Remove(this);
            Engine.Interface.Dialogs.Add(this);
        }

        /// <summary>
        /// Same removal as BringToFront, but the dialog is reinserted at index 0.
        /// </summary>
        public void SendToBack()
        {
            Engine.Interface.Dialogs.Remove(this);
            Engine.Interface.Dialogs.Insert(0, this);
        }

        /// <summary>
        /// Sets all four corners and rebuilds the quads once.
        /// </summary>
        public void SetBackgroundColors(Color tl, Color tr, Color bl, Color br)
        {
            topLeftColor = tl;
            topRightColor = tr;
            bottomLeftColor = bl;
            bottomRightColor = br;

            UpdateVertices();
        }

        /// <summary>
        /// Saves each child's Location, applies the new size, rebuilds the quads, and then passes
        /// each saved point back through the child's SetLocation. Outside the editor it finishes by
        /// running the EventResize script. Every controlList entry is cast to Control here, so
        /// entries must be controls.
        /// </summary>
        public override void SetSize(int w, int h)
        {
            List<Point> locs = new List<Point>();
            //Save control locations
            for (int i = 0; i < controlList.Count; i++)
            {
                locs.Add((controlList[i] as Common.UI.Control).Location);
            }
            boundingBox.Width = w; boundingBox.Height = h;
            UpdateVertices();
            for (int i = 0; i < controlList.Count; i++)
            {
                (controlList[i] as Common.UI.Control).SetLocation(locs[i].X, locs[i].Y);
            }
            if (!App.ISEDITOR)
                if (EventResize != null && EventResize.Length > 0)
                    Engine.Scripting.DoString(EventResize);
        }

        #region ControlFocus

        /// <summary>
        /// Disposes each non-null child and empties the list. It clears the shared focus only if it
        /// belonged to this dialog, but always clears the shared hover pointer, even when that
        /// pointer belongs to another dialog.
        /// </summary>
        public void RemoveAllControls()
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c != null)
                    c.Dispose();
            }
            controlList.Clear();
            if (controlFocus != null && controlFocus.Parent == this)
                controlFocus = null;
            controlMouseOver = null;
        }

        /// <summary>
        /// Unchecks every radio button in the given group through SetChecked(false, false), leaving
        /// focus alone.
        /// </summary>
        public void ClearRadioButtonGroup(uint groupIndex)
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c.ControlType == ControlType.RadioButton)
                {
                    RadioButton RBC = c as RadioButton;
                    if (RBC.ButtonGroup == groupIndex)
                        RBC.SetChecked(false, false);
                }
            }
        }

        /// <summary>
        /// Sends OnFocusOut to every radio button of the group without changing their checked state
        /// or the shared controlFocus field.
        /// </summary>
        public void ClearRadioButtonGroupFocus(uint groupIndex)
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c.ControlType == ControlType.RadioButton)
                {
                    RadioButton RBC = c as RadioButton;
                    if (RBC.ButtonGroup == groupIndex)
                        RBC.OnFocusOut();
                }
            }
        }

        /// <summary>
        /// Unchecks and focuses out every radio button of the group except notThis, which is left
        /// exactly as it is.
        /// </summary>
        public void ClearRadioButtonGroup(uint groupIndex, Common.UI.Control notThis)
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c.ControlType == ControlType.RadioButton)
                {
                    RadioButton RBC = c as RadioButton;
                    if (RBC.ButtonGroup == groupIndex && RBC != notThis)
                    {
                        RBC.SetChecked(false, false);
                        RBC.OnFocusOut();
                    }
                }
            }
        }

        /// <summary>
        /// Static because focus is global. A call for the control that already has focus re-sends
        /// OnFocusIn and returns, even if that control cannot have focus. Otherwise a control that
        /// cannot have focus is ignored and the old focus stays; if it can, the old control loses
        /// focus before the new one gains it.
        /// </summary>
        public static void RequestFocus(Common.UI.Control control)
        {
            if (controlFocus == control) // Already has focus?
            {
                control.OnFocusIn();
                return;
            }
            if (!control.CanHaveFocus)
                return;

            if (controlFocus != null)
                controlFocus.OnFocusOut();

            control.OnFocusIn();
            controlFocus = control;
        }

        public static void ClearFocus()
        {
            if (controlFocus != null)
            {
                controlFocus.OnFocusOut();
                controlFocus = null;
            }
        }

        /// <summary>
        /// Acts only when focus belongs to this dialog. It walks forward or backward through
        /// controls, crossing into linked dialogs, and gives focus to the first candidate whose
        /// dialog uses the keyboard and that can have focus. Reaching the original again means
        /// nothing else qualified, so focus stays where it was.
        /// </summary>
        private void OnCycleFocus(bool forward)
        {
            if (controlFocus == null || controlFocus.Parent != this)
                return;

            Common.UI.Control originalControlFocus = controlFocus;
            Common.UI.Control candidate = controlFocus;
            // The 65535-step bound stops a walk that never returns to the original control; ending
            // the loop that way throws.
            for (int i = 0; i < 65535; i++)
            {
                // Cycle to the next control.
                candidate = (forward) ? GetNextControl(candidate) : GetPreviousControl(candidate);

                // If we just cycled back to the original and it doesn't
                // want focus, end.
                if (candidate == originalControlFocus)
                    return;

                // The candidate's own dialog must have keyboard input on, so dialogs without it
                // are passed over during the walk.
                if (candidate != null && candidate.Parent.IsUsingKeyboard && candidate.CanHaveFocus)
                {
                    originalControlFocus.OnFocusOut();
                    controlFocus = candidate;
                    controlFocus.OnFocusIn();
                    return;
                }
            }

            // Just in case there are 65,535 dialogs linked together...
            throw new InvalidOperationException("Multiple dialogs are improperly chained together.");
        }

        /// <summary>
        /// Steps to index + 1 and, past the end of a dialog, moves to nextDialog at index 0; the
        /// while loop also skips linked dialogs that have no controls. Example: a control at index
        /// 2 of a three-control dialog yields index 0 of the next dialog. It relies on
        /// control.index matching the control's position in controlList.
        /// </summary>
        static Common.UI.Control GetNextControl(Common.UI.Control control)
        {
            int index = (int)control.index + 1;
            Dialog dialog = control.Parent;

            // If we just left the current dialog, go to the next.
            while (index >= dialog.controlList.Count)
            {
                dialog = dialog.nextDialog;
                index = 0;
            }

            return dialog.controlList[index] as Common.UI.Control;
        }

        /// <summary>
        /// Steps to index - 1 and, below 0, moves to prevDialog (or back to the control's own
        /// dialog if the link is null) at its last control. An empty dialog yields -1, so the loop
        /// moves on to the dialog before it.
        /// </summary>
        static Common.UI.Control GetPreviousControl(Common.UI.Control control)
        {
            int index = (int)control.index - 1;
            Dialog dialog = control.Parent;

            // If we just left the first control go to the last.
            while (index < 0)
            {
                dialog = dialog.prevDialog;
                if (dialog == null)
                    dialog = control.Parent;

                index = dialog.controlList.Count - 1;
            }

            return dialog.controlList[index] as Common.UI.Control;
        }

        /// <summary>
        /// Gives focus to the first control in list order that can have focus, clearing the old
        /// focus first; if none can, focus is left unchanged.
        /// </summary>
        public void Focus()
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (!c.CanHaveFocus)
                    continue;

                Dialog.ClearFocus();
                Dialog.controlFocus = c;
                Dialog.controlFocus.OnFocusIn();
                break;
            }
        }

        /// <summary>
        /// Focuses the first control flagged isDefault, without checking CanHaveFocus; OnKeyDown
        /// uses it when Tab is pressed and nothing has focus.
        /// </summary>
        private void FocusDefaultControl()
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c.isDefault)
                {
                    Dialog.ClearFocus();
                    Dialog.controlFocus = c;
                    Dialog.controlFocus.OnFocusIn();
                    break;
                }
            }
        }

        #endregion

        #region Control Events
        /// <summary>
        /// Returns the control we are pointing at presently.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public Common.UI.Control GetControlAtPoint(Point pt)
        {
            // The focused control has priority, when it is one of this dialog's.
            if (controlFocus != null && controlFocus.Parent == this && controlFocus.ContainsPoint(pt))
                return controlFocus;

            // Now allow a normal search for the rest
            for (int i = (controlList.Count - 1); i > -1; --i)
            {
                // Searching from the end means that where controls overlap, the one later in the
                // list, which drawItems also draws later, wins.
                if (controlList[i] != null)
                {
                    Common.UI.Control c = (Common.UI.Control)controlList[i];
                    // In the editor, hidden controls are still hit-tested.
                    if (App.ISEDITOR || c.Visible)
                        if (c.ContainsPoint(pt))
                            return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first child with this ID, or null when there is none.
        /// </summary>
        public Common.UI.Control GetControl(int id)
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c != null && c.ID == id)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Moving the control to the end of controlList makes it draw after its siblings and be
        /// hit-tested before them; its index field keeps its old value.
        /// </summary>
        public void BringToFront(int id)
        {
            object temp = GetControl(id);
            controlList.Remove(temp);
            controlList.Add(temp);
        }

        /// <summary>
        /// Reinsertion at 0 makes the control draw first and be hit-tested last.
        /// </summary>
        public void SendToBack(int id)
        {
            object temp = GetControl(id);
            controlList.Remove(temp);
            controlList.Insert(0, temp);
        }

        /// <summary>
        /// Removes only the first control with this ID. Unlike RemoveAllControls, it neither
        /// disposes the control nor touches the focus and hover fields.
        /// </summary>
        public void RemoveControl(int id)
        {
            for (int i = 0; i < controlList.Count; i++)
            {
                if (controlList[i] != null && (controlList[i] as Common.UI.Control).ID == id)
                {
                    controlList[i] = null;
                    controlList.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Null when no control has the ID or when the control found is not an ActionController.
        /// </summary>
        public ActionController GetActionController(int id)
        {
            return GetControl(id) as ActionController;
        }

        #endregion

        #region Control Initalizing

        /// <summary>
        /// Grows fontList with -1 slots until index fits, registers a non-italic font globally and
        /// stores its global index in the slot. Example: an empty list with index 2 gains three
        /// slots, and slot 2 receives the font.
        /// </summary>
        public void SetFont(uint index, string faceName, uint height, FontWeight weight)
        {
            // Grow the list up to the index, filling new slots with -1
            while (fontList.Count <= index)
                fontList.Add(-1);

            int iFont = DialogResourceManager.GetGlobalInstance().AddFont(faceName, height, weight, false);

            fontList[((int)index)] = iFont;
        }

        /// <summary>
        /// The slot must already exist, since the ArrayList indexer throws for an index at or
        /// beyond Count.
        /// </summary>
        public FontNode GetFont(uint index)
        {
            return DialogResourceManager.GetGlobalInstance().GetFontNode((int)fontList[((int)index)]);
        }

        /// <summary>
        /// Same lookup as GetFont, but through the shared Elements.textureList rather than a
        /// per-dialog list.
        /// </summary>
        public TextureNode GetTexture(uint index)
        {
            return DialogResourceManager.GetGlobalInstance().GetTextureNode((int)Elements.textureList[((int)index)]);
        }

        /// <summary>
        /// Stamps the control with the current list count, which is the position AddControl then
        /// gives it, and copies into the control's element slots every default element registered
        /// for its ControlType. OnInitialize runs last, after the elements are in place. A null
        /// control throws ArgumentNullException.
        /// </summary>
        public void InitializeControl(Common.UI.Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control", "You cannot pass in a null control to initialize");

            control.index = (uint)controlList.Count;

            for (int i = 0; i < Elements.defaultElementList.Count; i++)
            {
                ElementHolder pdeh = (ElementHolder)Elements.defaultElementList[i];
                if (pdeh.ControlType == control.ControlType)
                {
                    control[pdeh.ElementIndex] = pdeh.Element;
                }
            }

            control.OnInitialize();
        }

        /// <summary>
        /// Adds a control
        /// </summary>
        /// <param name="control"></param>
        public void AddControl(Common.UI.Control control)
        {
            // Initializing before the add is what makes control.index equal the control's list
            // position.
            InitializeControl(control);
            controlList.Add(control);
        }
        
        /// <summary>
        /// ID, hotkey and scripts are assigned after AddControl, so OnInitialize runs before the
        /// control has its ID.
        /// </summary>
        public ActionKey AddActionKey(int id, Keys hotkey, string _btnDown, string _btnUp)
        {
            ActionKey b = new ActionKey(this);
            AddControl(b);

            b.ID = id;
            b.HotKey = hotkey;
            // UIScripted's Click and ButtonUp handlers run these, as for an action controller.
            b.LuaMouseDown = _btnDown;
            b.LuaMouseUp = _btnUp;

            return b;
        }

        /// <summary>
        /// The int hotkey is cast to Keys; MessageProc compares this value against
        /// Engine.Interface.LastControllerButtonID to match controller buttons.
        /// </summary>
        public ActionController AddActionController(int id, int hotkey, string _btnDown, string _btnUp)
        {
            ActionController b = new ActionController(this);
            AddControl(b);

            b.ID = id;
            b.HotKey = (Keys)hotkey;
            b.LuaMouseUp = _btnUp;
            b.LuaMouseDown = _btnDown;
           
            return b;
        }
        
        #endregion

        #region Helper Methods


        /// <summary>
        /// Linear scan that skips null entries; NextID calls it once per candidate ID.
        /// </summary>
        private bool idIsUsed(int id)
        {
            foreach (Common.UI.Control c in controlList)
            {
                if (c != null && c.ID == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds both quads in pre-transformed screen coordinates with z 0.5 and rhw 1. The corner
        /// order top-left, top-right, bottom-right, bottom-left forms a fan of two triangles, and
        /// per-vertex colors give the background its gradient.
        /// </summary>
        private void UpdateVertices()
        {
            vertices = new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[]
            {
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X, Bounds.Y, 0.5f, 1.0f, topLeftColor.ToArgb(), 0.0f, 0.5f),
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X + Bounds.Width, Bounds.Y, 0.5f, 1.0f,topRightColor.ToArgb(), 1.0f, 0.5f),
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X + Bounds.Width, Bounds.Y + Bounds.Height, 0.5f, 1.0f, bottomRightColor.ToArgb(), 1.0f, 1.0f),
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X, Bounds.Y + Bounds.Height, 0.5f, 1.0f, bottomLeftColor.ToArgb(), 0.0f, 1.0f),
            };

            // Header quad spans Bounds.Y to Bounds.Y + CaptionHeight in one flat headerColor.
            headerVertices = new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[]
            {
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X, Bounds.Y, 0.5f, 1.0f, headerColor.ToArgb(), 0.0f, 0.5f),
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X + Bounds.Width, Bounds.Y, 0.5f, 1.0f,headerColor.ToArgb(), 1.0f, 0.5f),
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X + Bounds.Width, Bounds.Y + CaptionHeight, 0.5f, 1.0f, headerColor.ToArgb(), 1.0f, 1.0f),
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured(Bounds.X, Bounds.Y + CaptionHeight, 0.5f, 1.0f, headerColor.ToArgb(), 0.0f, 1.0f),
            };
        }
        
        #endregion

        #region Rendering

        #region Control States

        /// <summary>
        /// While a header drag is active, every point counts as inside this dialog; otherwise only
        /// points inside Bounds do.
        /// </summary>
        public override bool ContainsPoint(Point pt)
        {
            if (isDragging)
                return true;

            return Bounds.Contains(pt);
        }

        #endregion

        /// <summary>
        /// Returns early with no device and, outside the editor, when the dialog is hidden or, on a
        /// main pass, has CanRender off. It draws the body quads with diffuse-only states, switches
        /// to texture-modulate states and binds texture 0, then draws children and caption inside
        /// one sprite batch. Applying the state block that drawBody captured restores the device
        /// states.
        /// </summary>
        public void OnRender(float elapsedTime, bool mainRender, Microsoft.DirectX.Direct3D.Device device)
        {
            if (device == null)
                return;

            if (!App.ISEDITOR)
                if (!Visible || (mainRender && !CanRender))
                    return;

            // See timeLastRefresh for when this refresh fires; Refresh resets hover and press
            // tracking for all dialogs.
            if (timeLastRefresh < timeRefresh)
            {
                timeLastRefresh = FrameworkTimer.GetTime();
                Refresh();
            }

            DialogResourceManager manager = DialogResourceManager.GetGlobalInstance();

            if (manager != null)
            {
                drawBody(device, manager);
                resetTextureStates(device);

                // Texture 0 of the shared list is bound before the sprite batch; a missing node or
                // texture leaves the current binding in place.
                TextureNode main = GetTexture(0);

                if (main != null)
                  if (main.Texture != null)
                    device.SetTexture(0, main.Texture);

                // DoNotSaveState tells the sprite not to save and restore device state itself;
                // StateBlock.Apply after End does that restore.
                manager.Sprite.Begin(SpriteFlags.DoNotSaveState);

                drawItems(elapsedTime, device);
                drawCaption(elapsedTime, device);

                manager.Sprite.End();
                manager.StateBlock.Apply();
            }
        }

        /// <summary>
        /// SelectArg2 with Diffuse for color, and SelectArg1 with Diffuse for alpha, take both from
        /// the vertex colors alone, so the quads ignore any bound texture.
        /// </summary>
        private void setBodyTextureState(Microsoft.DirectX.Direct3D.Device device)
        {
            device.TextureState[0].ColorOperation = TextureOperation.SelectArg2;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
            device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
        }

        /// <summary>
        /// Standard alpha blending of source times alpha plus destination times one minus alpha,
        /// with alpha testing off so transparent corners still blend.
        /// </summary>
        private void setRenderState(Microsoft.DirectX.Direct3D.Device device)
        {
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.AlphaTestEnable = false;
        }

        /// <summary>
        /// Captures the state block first, when present, so OnRender can restore it. Z-buffering
        /// and both shaders are turned off so the quads draw through the fixed pipeline. The
        /// background goes before the header, so the header covers the top strip.
        /// </summary>
        private void drawBody(Microsoft.DirectX.Direct3D.Device device, DialogResourceManager d)
        {
            if (d.StateBlock != null) d.StateBlock.Capture();

            setRenderState(device);
            setBodyTextureState(device);

            device.RenderState.ZBufferEnable = false;
            device.VertexShader = null;
            device.PixelShader = null;

            device.VertexFormat = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
            if (vertices != null)
                device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, vertices);

            if (headerVertices != null)
                device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, headerVertices);
        }

        /// <summary>
        /// Modulates texture by diffuse for both color and alpha, so sprite tint colors multiply
        /// the texture, and sets linear minification filtering.
        /// </summary>
        private void resetTextureStates(Microsoft.DirectX.Direct3D.Device device)
        {
            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
            device.SamplerState[0].MinFilter = TextureFilter.Linear;
        }

        /// <summary>
        /// Draws the caption sprite across the header strip and then the caption text on top of it;
        /// a CaptionHeight of 0 or less draws no caption.
        /// </summary>
        private void drawCaption(float elapsedTime, Microsoft.DirectX.Direct3D.Device device)
        {
            if (CaptionHeight > 0)
            {
                // Content drawing adds CaptionHeight to every rectangle. Starting at
                // -CaptionHeight therefore puts the caption at Bounds.Y. Example: Bounds at
                // (100,50) with CaptionHeight 18 gives -18+50+18 = y 50.
                Rectangle r = new Rectangle(0, -CaptionHeight, Bounds.Width, CaptionHeight);

                DrawSprite(Elements.captionElement, r);
                // Indents the text 5 pixels; the sprite above was already drawn with the unshifted
                // rectangle.
                r.Offset(5, 0);
                // Appending null to a string adds nothing, so only minimized dialogs get the
                // suffix.
                string text = CaptionText + (IsMinimized ? " (Minimized)" : null);
                DrawCaptionText(text, Elements.captionElement, r, true);
            }
        }

        /// <summary>
        /// When the global focus belongs to another dialog, the loop's skip never matches a child
        /// here and the final call is not made, so every child is drawn exactly once.
        /// </summary>
        private void drawItems(float elapsedTime, Microsoft.DirectX.Direct3D.Device device)
        {
            //Loop all our controls
            for (int i = 0; i < controlList.Count; i++)
            {
                //Draw all but the focused control
                if (controlList[i] != controlFocus && controlList[i] != null)
                {
                    (controlList[i] as Common.UI.Control).Render(device, elapsedTime);
                }
            }

            //The focused control is drawn last
            if (controlFocus != null && controlFocus.Parent == this)
                controlFocus.Render(device, elapsedTime);
        }


        //used by character dialog
        public void OnRenderNoEnd(float elapsedTime)
        {
            // Repeats OnRender inline but takes the device from the resource manager, ignores
            // CanRender and does not null-check vertices or texture 0. The sprite batch begun here
            // is left open, and the captured state block is not applied, so both remain for the
            // code that runs next.
            if (!App.ISEDITOR)
                if (!Visible)
                    return;

            if (timeLastRefresh < timeRefresh)
            {
                timeLastRefresh = FrameworkTimer.GetTime();
                Refresh();
            }

            Microsoft.DirectX.Direct3D.Device device = DialogResourceManager.GetGlobalInstance().Device;

            // Captures device state before the changes below; this method itself never applies it
            // back.
            DialogResourceManager.GetGlobalInstance().StateBlock.Capture();

            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.AlphaTestEnable = false;

            device.TextureState[0].ColorOperation = TextureOperation.SelectArg2;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
            device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;

            device.RenderState.ZBufferEnable = false;
            device.VertexShader = null;
            device.PixelShader = null;

            device.VertexFormat = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
            device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, vertices);
            device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, headerVertices);

            device.TextureState[0].ColorOperation = TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
            device.SamplerState[0].MinFilter = TextureFilter.Linear;

            TextureNode node = GetTexture(0);
            // GetTexture(0) must return a node, since its Texture is read without a null check.
            device.SetTexture(0, node.Texture);

            DialogResourceManager.GetGlobalInstance().Sprite.Begin(SpriteFlags.DoNotSaveState);

            //Loop all our controls
            for (int i = 0; i < controlList.Count; i++)
            {
                //Draw all but the focused control
                if (controlList[i] != controlFocus && controlList[i] != null)
                {
                    (controlList[i] as Common.UI.Control).Render(device, elapsedTime);
                }
            }

            //The focused control is drawn last
            if (controlFocus != null && controlFocus.Parent == this)
                controlFocus.Render(device, elapsedTime);
            //Render our grab bar    
            if (CaptionHeight > 0)
            {
                // Same caption placement as drawCaption: starting at -CaptionHeight puts the strip
                // at Bounds.Y once the helpers add the caption offset.
                Rectangle r = new Rectangle(0, -CaptionHeight, Bounds.Width, CaptionHeight);

                DrawSprite(Elements.captionElement, r);
                r.Offset(5, 0);
                string text = CaptionText + (IsMinimized ? " (Minimized)" : null);
                DrawCaptionText(text, Elements.captionElement, r, true);
            }
        }

        /// <summary>
        /// Clears the shared hover and press pointers, which affects every dialog since they are
        /// static, then asks each child to refresh. Every controlList entry must be a non-null
        /// control here.
        /// </summary>
        private void Refresh()
        {
            if (controlMouseOver != null)
                controlMouseOver = null;

            controlMouseDown = null;
            controlMouseOver = null;
            //Refresh all our controls
            foreach (Common.UI.Control c in controlList)
            {
                c.Refresh();
            }
        }

        #region Drawing Text (Easy)

        /// <summary>
        /// Skipped when the element's current font color is fully transparent. It uses the caption
        /// font and captionColor rather than the element's own font and color. The black shadow is
        /// drawn 1 pixel down and right first, so the main text lands on top of it. Example:
        /// drawCaption's rectangle (5, -18) with Bounds at (100, 50) and CaptionHeight 18 lands at
        /// screen (105, 50).
        /// </summary>
        public void DrawCaptionText(string text, Element element, Rectangle rect, bool shadow)
        {
            // No need to draw fully transparent layers
            if (element.FontColor.Current.Alpha == 0)
                return;
            Rectangle rScreen = rect;
            rScreen.Offset(Bounds.X, Bounds.Y);
            if (CaptionHeight > 0)
                rScreen.Offset(0, CaptionHeight);

            DialogResourceManager.GetGlobalInstance().Sprite.Transform = Matrix.Identity;
            FontNode node = DialogResourceManager.GetGlobalInstance().GetFontNode(CaptonFontNode);
            if (shadow)
            {
                Rectangle rShadow = rScreen;
                rShadow.Offset(1, 1);
                node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, text, rShadow,
                    element.textFormat, Color.Black.ToArgb());
            }
            node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, text, rScreen,
                element.textFormat, captionColor);
        }

        /// <summary>
        /// Returns how many leading characters of _text measure narrower than _x, trimming one
        /// character from the end per step. Example: if "a", "ab" and "abc" measure 7, 14 and 21
        /// and _x is 16, then 21 fails, "ab" passes, and the result is 2. It reaches 0 when even
        /// the empty string does not pass.
        /// </summary>
        public int GetFontIndexFromLocation(int _x, int _fontIndex, string _text, int _fontColor, Element element)
        {
            FontNode node = DialogResourceManager.GetGlobalInstance().GetFontNode(_fontIndex);

            for (int i = _text.Length; i > -1; i--)
            {
                if (_x > node.Font.MeasureString(DialogResourceManager.GetGlobalInstance().Sprite, _text, element.textFormat, _fontColor).Width)
                {
                    return i;
                }
                else if (_text.Length > 0)
                {
                    _text = _text.Remove(_text.Length - 1);
                }
            }
            return 0;
        }

        /// <summary>
        /// Re-sends OnFocusIn to the shared focused control only if it belongs to this dialog and
        /// is enabled.
        /// </summary>
        public void GotFocus()
        {
            if (controlFocus != null && controlFocus.Parent == this && controlFocus.Enabled)
                controlFocus.OnFocusIn();
        }

        /// <summary>
        /// Mirror of GotFocus, sending OnFocusOut under the same conditions.
        /// </summary>
        public void LostFocus()
        {
            if (controlFocus != null && controlFocus.Parent == this && controlFocus.Enabled)
                controlFocus.OnFocusOut();
        }

        /// <summary>
        /// Looks the font up by global font index rather than by dialog slot. Fully transparent
        /// colors and null or empty text draw nothing. Text that fits, or any text with wrapping
        /// off, is drawn once; otherwise it wraps word by word on spaces.
        /// </summary>
        public void DrawText(string text, Element element, Rectangle rect, bool shadow, int _fontIndex, int _fontColor, bool wrapText)
        {
            // No need to draw fully transparent layers
            Color final = Color.FromArgb(_fontColor);
            if (final.A == 0)
                return;

            if (text == null)
                return;
            if (text.Length == 0)
                return;

            Rectangle rScreen = rect;
            rScreen.Offset(Bounds.X, Bounds.Y);
            if (CaptionHeight > 0)
                rScreen.Offset(0, CaptionHeight);

            DialogResourceManager.GetGlobalInstance().Sprite.Transform = Matrix.Identity;
            FontNode node = DialogResourceManager.GetGlobalInstance().GetFontNode(_fontIndex);

            if (shadow)
            {
                Rectangle rShadow = rScreen;
                rShadow.Offset(1, 1);
                node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, text, rShadow,
                    element.textFormat, Color.Black.ToArgb());
            }

            Rectangle fSize = node.Font.MeasureString(DialogResourceManager.GetGlobalInstance().Sprite, text, element.textFormat, _fontColor);
            // Wrapping starts only when the whole text is at least as wide as the screen rectangle
            // and wrapText is true.
            if (fSize.Width < rScreen.Width || !wrapText)
                node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, text, rScreen,
                element.textFormat, _fontColor);
            else
            {
                // offy is the downward offset of the current line, and iter counts the words
                // appended in the branch where they fit, so the first such word gets no leading
                // space. Example: if "one two" fits but the candidate with "three" does not, "one
                // two" is drawn at offset 0, offy grows by the measured height, and "three" starts
                // the next line.
                int offy = 0;
                string[] words = text.Split(' ');
                string cur = "";
                int iter = 0;
                foreach (string t in words)
                {
                    string newCur = cur + " " + t;
                    Rectangle measure = node.Font.MeasureString(DialogResourceManager.GetGlobalInstance().Sprite, newCur, element.textFormat, _fontColor);
                    if (measure.Width > rScreen.Width)
                    {
                        node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, cur,
                        new Rectangle(rScreen.X, rScreen.Y + offy, rScreen.Width, rScreen.Height),
                            element.textFormat, _fontColor);
                        // The step down is the height measured for the candidate line that
                        // overflowed.
                        offy += measure.Height;
                        cur = t;
                    }
                    else
                    {
                        iter++;
                        cur += (iter > 1 ? " " + t : t);
                    }
                }
                // Draws whatever words remain after the loop as the last line.
                node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, cur,
                    new Rectangle(rScreen.X, rScreen.Y + offy, rScreen.Width, rScreen.Height),
                        element.textFormat, _fontColor);
            }
        }

        /// <summary>
        /// Uses the element's dialog font slot through GetFont and its current font color, and
        /// never wraps; the color alpha check skips transparent text.
        /// </summary>
        public void DrawText(string text, Element element, Rectangle rect, bool shadow)
        {
            // No need to draw fully transparent layers
            if (element.FontColor.Current.Alpha == 0)
                return;

            Rectangle rScreen = rect;
            rScreen.Offset(Bounds.X, Bounds.Y);
            if (CaptionHeight > 0)
                rScreen.Offset(0, CaptionHeight);

            DialogResourceManager.GetGlobalInstance().Sprite.Transform = Matrix.Identity;
            FontNode node = GetFont(element.FontIndex);

            if (shadow)
            {
                Rectangle rShadow = rScreen;
                rShadow.Offset(1, 1);
                node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, text, rShadow,
                    element.textFormat, Color.Black.ToArgb());
            }

            node.Font.DrawText(DialogResourceManager.GetGlobalInstance().Sprite, text, rScreen,
                element.textFormat, element.FontColor.Current.ToArgb());
        }

        /// <summary>
        /// Skipped when the texture tint is fully transparent. The sprite transform scales the
        /// source rectangle to the screen size, so the position is divided by the scale so that it
        /// lands on the screen top-left after scaling. Example: a 32x16 source drawn to 64x16 at
        /// screen (100, 68) scales by (2, 1) and draws at (50, 68), which becomes (100, 68).
        /// </summary>
        public void DrawSprite(Element element, Rectangle rect)
        {
            // No need to draw fully transparent layers
            if (element.TextureColor.Current.Alpha == 0)
                return;

            Rectangle rTexture = element.textureRect;
            Rectangle rScreen = rect;
            rScreen.Offset(Bounds.X, Bounds.Y);
            if (CaptionHeight > 0)
                rScreen.Offset(0, CaptionHeight);

            TextureNode node = GetTexture(element.TextureIndex);
            float fScaleX = (float)rScreen.Width / rTexture.Width;
            float fScaleY = (float)rScreen.Height / rTexture.Height;

            DialogResourceManager.GetGlobalInstance().Sprite.Transform = Matrix.Scaling(fScaleX, fScaleY, 1.0f);

            Vector3 v = new Vector3(rScreen.Left, rScreen.Top, 0.0f);
            v.X /= fScaleX;
            v.Y /= fScaleY;

            DialogResourceManager.GetGlobalInstance().Sprite.Draw(node.Texture, rTexture,
                new Vector3(), v, element.TextureColor.Current.ToArgb());
        }

        /// <summary>
        /// Same placement as the element overload, but with an explicit texture and source
        /// rectangle and a white tint, which leaves texture colors unchanged under modulation.
        /// </summary>
        public void DrawSprite(Texture _texture, Rectangle _uvw, Rectangle _rect)
        {
            Rectangle rTexture = _uvw;
            Rectangle rScreen = _rect;
            rScreen.Offset(Bounds.X, Bounds.Y);
            if (CaptionHeight > 0)
                rScreen.Offset(0, CaptionHeight);

            float fScaleX = (float)rScreen.Width / rTexture.Width;
            float fScaleY = (float)rScreen.Height / rTexture.Height;

            DialogResourceManager.GetGlobalInstance().Sprite.Transform = Matrix.Scaling(fScaleX, fScaleY, 1.0f);

            Vector3 v = new Vector3(rScreen.Left, rScreen.Top, 0.0f);
            v.X /= fScaleX;
            v.Y /= fScaleY;

            DialogResourceManager.GetGlobalInstance().Sprite.Draw(_texture, rTexture,
                new Vector3(), v, System.Drawing.Color.White.ToArgb());
        }

        /// <summary>
        /// Builds one 2D transform that scales the source to the screen size, rotates by _rotation
        /// radians about _center, and translates to the screen top-left; the sprite is then drawn
        /// at the origin because the transform already places it.
        /// </summary>
        public void DrawSprite(Texture _texture, Rectangle _uvw, Rectangle _rect, System.Drawing.Color _color, float _rotation, Vector2 _center)
        {
            Rectangle rScreen = _rect;
            rScreen.Offset(Bounds.X, Bounds.Y);
            if (CaptionHeight > 0)
                rScreen.Offset(0, CaptionHeight);

            Vector3 v = new Vector3(rScreen.Left, rScreen.Top, 0.0f);

            DialogResourceManager.GetGlobalInstance().Sprite.Transform =
                Matrix.Transformation2D(new Vector2(), 0, new Vector2((float)rScreen.Width / _uvw.Width, (float)rScreen.Height / _uvw.Height), _center, _rotation, new Vector2(v.X, v.Y));

            DialogResourceManager.GetGlobalInstance().Sprite.Draw(_texture, _uvw,
                new Vector3(), new Vector3(), _color);
        }

        #region Helpers

        /// <summary>
        /// Shadow off and wrapping on.
        /// </summary>
        public void DrawText(string text, Element element, Rectangle rect, int _fontIndex, int _fontColor)
        {
            DrawText(text, element, rect, false, _fontIndex, _fontColor, true);
        }

        /// <summary>
        /// Shadow off with the caller's wrap choice.
        /// </summary>
        public void DrawText(string text, Element element, Rectangle rect,
            int _fontIndex, int _fontColor, bool wrapText)
        {
            DrawText(text, element, rect, false, _fontIndex, _fontColor, wrapText);
        }

        /// <summary>
        /// Draws in caption style with a shadow; _time is not read.
        /// </summary>
        public void DrawText(string text, Rectangle rect, float _time)
        {
            DrawCaptionText(text, Elements.captionElement, rect, true);
        }
        #endregion

        /// <summary>
        /// Converts the rectangle to screen space and shifts every corner by -0.5 so that Direct3D
        /// 9 pre-transformed vertices line up with pixel centers. Flushing the sprite first draws
        /// any queued sprites before this quad, which keeps the draw order. The stage switches to
        /// diffuse-only for the quad and goes back to Modulate afterwards; the vertex declaration
        /// saved at the start is reassigned.
        /// </summary>
        public void DrawRectangle(Rectangle rect, Microsoft.DirectX.Direct3D.ColorValue color)
        {
            rect.Offset(Bounds.X, Bounds.Y);
            int colorToArgb = color.ToArgb();
            if (CaptionHeight > 0)
                rect.Offset(0, CaptionHeight);

            Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] verticies = 
                new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[]
                {
                    new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured((float)(rect.Left - 0.5), (float)(rect.Top - 0.5), 0.5f, 1.0f, colorToArgb, 0.0f, 0.0f),
                    new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured((float)(rect.Right - 0.5), (float)(rect.Top - 0.5), 0.5f, 1.0f, colorToArgb, 0.0f, 0.0f),
                    new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured((float)(rect.Right - 0.5), (float)(rect.Bottom - 0.5), 0.5f, 1.0f, colorToArgb, 0.0f, 0.0f),
                    new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured((float)(rect.Left - 0.5), (float)(rect.Bottom - 0.5), 0.5f, 1.0f, colorToArgb, 0.0f, 0.0f),
                };
                

            Microsoft.DirectX.Direct3D.Device device = Framework.Device;
            DialogResourceManager.GetGlobalInstance().Sprite.Flush();

            using (VertexDeclaration vertexDeclaration = device.VertexDeclaration)
            {
                device.VertexFormat = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
                // Only the operations change; argument 2 is Diffuse after resetTextureStates, so
                // SelectArg2 takes the vertex color.
                device.TextureState[0].ColorOperation = TextureOperation.SelectArg2;
                device.TextureState[0].AlphaOperation = TextureOperation.SelectArg2;

                device.DrawUserPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan, 2, verticies);

                device.TextureState[0].ColorOperation = TextureOperation.Modulate;
                device.TextureState[0].AlphaOperation = TextureOperation.Modulate;

                device.VertexDeclaration = vertexDeclaration;
            }
        }

        #endregion

        #region User Events

        #region Wrappers

        /// <summary>
        /// Tries the focused control of this dialog, then the hovered control, passing coordinates
        /// relative to the control's Location; either one ends the event as handled. Only when
        /// neither takes it does the wheel script run, and the method then still returns false.
        /// </summary>
        public override bool OnMouseWheel(MouseEventArgs e)
        {
            if (!IsUsingMouse)
                return false;

            if (controlFocus != null && controlFocus.Parent == this)
            {
                // Focus takes the wheel without the enabled and visible checks applied to the
                // hovered control.
                controlFocus.OnMouseWheel(new MouseEventArgs(e.Button, e.Clicks,e.X - controlFocus.Location.X,e.Y - controlFocus.Location.Y,e.Delta));
                return true;
            }
            if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;
            if (controlMouseOver != null)
            {
              controlMouseOver.OnMouseWheel(new MouseEventArgs(e.Button, e.Clicks, e.X - controlMouseOver.Location.X, e.Y - controlMouseOver.Location.Y, e.Delta));
              return true;
            }

            if (LuaMouseWheelEvent != null)
            {
                Engine.Scripting.DoString(Args.Mouse(this, e) + LuaMouseWheelEvent);
            }

            return false;
        }

        /// <summary>
        /// The key-up script always runs first. The focused control can then consume the key; if
        /// not, the first enabled, visible hotkey control whose key matches and that is marked
        /// pressed is unmarked and fires its key-up script. Only consumption by the focused control
        /// returns true.
        /// </summary>
        public override bool OnKeyUp(KeyEventArgs e)
        {
            if (!IsUsingKeyboard)
                return false;

            LuaKeyUpEvent(e);

            if (Dialog.controlFocus != null && Dialog.controlFocus.Enabled && Dialog.controlFocus.Visible && Dialog.controlFocus.OnKeyUp(e))
                return true;

            foreach (object control in controlList)
            {
                if (control is Common.UI.HotKeyControl)
                {
                    Common.UI.HotKeyControl hotKeyControl = control as Common.UI.HotKeyControl;
                    if (hotKeyControl != null && hotKeyControl.Enabled && hotKeyControl.Visible)
                    {
                        if (hotKeyControl.HotKey == e.KeyCode && hotKeyControl.hotkeypressed)
                        {
                            hotKeyControl.hotkeypressed = false;
                            hotKeyControl.LuaHotKeyUpEvent();
                            break;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Records the key and runs the key-down script. Tab moves focus (Shift, read from the
        /// native key state, reverses the direction) and is then still passed to the focused
        /// control, which can consume the key. A hovered control also sees the key but does not
        /// stop processing. Finally, the first matching hotkey control fires its key-down script
        /// once per press, or on every repeat when Turbo is set.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (!IsUsingKeyboard)
                return false;

            LastKeyPressedNumber = e.KeyValue;
            LastKeyPressedString = e.KeyData.ToString();

            LuaKeyDownEvent(e);

            if (e.KeyCode == Keys.Tab)
            {
                if (controlFocus == null)
                    FocusDefaultControl();
                else
                {
                    bool shiftDown = NativeMethods.IsKeyDown(Keys.ShiftKey);
                    OnCycleFocus(!shiftDown);
                }
            }

            if (controlFocus != null && controlFocus.Enabled && controlFocus.Visible && controlFocus.OnKeyDown(e))
                return true;
        
            if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;

            if (controlMouseOver != null)
                controlMouseOver.OnKeyDown(e);

            foreach (object control in controlList)
            {
                if (control is Common.UI.HotKeyControl)
                {
                    Common.UI.HotKeyControl hotKeyControl = control as Common.UI.HotKeyControl;
                    if (hotKeyControl != null && hotKeyControl.Enabled && hotKeyControl.Visible)
                    {
                        if (hotKeyControl.HotKey == e.KeyCode && (hotKeyControl.Turbo || !hotKeyControl.hotkeypressed))
                        {
                            hotKeyControl.hotkeypressed = true;
                            hotKeyControl.LuaHotKeyDownEvent();
                            break;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the other key handlers, this one also returns early when the dialog is disabled
        /// or hidden; after the script, the focused control can consume the press, and the hovered
        /// control sees it without ending processing.
        /// </summary>
        public override bool OnKeyPress(KeyPressEventArgs e)
        {
            if (!IsUsingKeyboard || !Enabled || !Visible)
                return false;

            LuaKeyPressEvent(e);
            if (controlFocus != null && controlFocus.Enabled && controlFocus.Visible && controlFocus.OnKeyPress(e))
                return true;

            if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;

            if (controlMouseOver != null)
                controlMouseOver.OnKeyPress(e);

            return false;
        }

        #endregion

        #region Dialog Actions

        /// <summary>
        /// Hit-tests the pointer. Entering a new enabled control sends leave to the old one and
        /// enter to the new one, and marks the new one as pressed too. Every hit sends a move with
        /// control-relative coordinates. With no enabled control under the pointer, the old one
        /// gets leave and both pointers are cleared. Returns whether an enabled control was found.
        /// </summary>
        private bool declareControl(MouseEventArgs e)
        {
            Common.UI.Control c = GetControlAtPoint(e.Location);
            if (c != null && c.Enabled)
            {
                if (controlMouseOver != null && c != controlMouseOver)
                    controlMouseOver.OnMouseLeave(e);

                if (controlMouseOver != c)
                {
                    controlMouseOver = c;
                    controlMouseDown = c;
                    controlMouseOver.OnMouseEnter(e);
                }

                controlMouseOver.OnMouseMove(new MouseEventArgs(e.Button, e.Clicks, e.X - c.Location.X, e.Y - c.Location.Y, e.Delta));

                return true;
            }
            else if (controlMouseOver != null)
                controlMouseOver.OnMouseLeave(e);
            
            controlMouseOver = null;
            controlMouseDown = null;

            return false;
        }

        /// <summary>
        /// headerMouseDown treats y below 0 as the header, matching the drawing helpers, where
        /// content y 0 sits CaptionHeight below Bounds.Y. With positions relative to the dialog,
        /// moving it by the pointer's offset from the grab point puts the grab point back under the
        /// pointer. Example: grabbed at (40, -10), a pointer at (45, -7) moves the dialog by (5,
        /// 3).
        /// </summary>
        public override bool OnMouseMove(MouseEventArgs e)
        {
            if (AllowMove && isDragging)
            {
                int moveX = e.Location.X - offGrabX;
                int moveY = e.Location.Y - offGrabY;
                SetLocation(Location.X + moveX, Location.Y + moveY);
                return true;
            }
            else if (declareControl(e))
                return true;

            return LuaMouseMoveEvent(e);
        }

        /// <summary>
        /// When any control holds the shared focus, it receives the event and the handler reports
        /// it handled; otherwise an enabled, visible hovered control does, and failing that the Lua
        /// enter handler decides.
        /// </summary>
        public override bool OnMouseEnter(MouseEventArgs e)
        {
            if (!IsUsingMouse)
                return false;
            else if (controlFocus != null)
            {
                controlFocus.OnMouseEnter(e);
                return true;
            }
            else if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;
            if (controlMouseOver != null)
            {
                controlMouseOver.OnMouseEnter(e);
                return true;
            }

            return LuaMouseEnterEvent(e);
        }

        /// <summary>
        /// Same order as OnMouseEnter: focused control, then hovered control, then the Lua leave
        /// handler.
        /// </summary>
        public override bool OnMouseLeave(MouseEventArgs e)
        {
            if (!IsUsingMouse)
                return false;
            else if (controlFocus != null)
            {
                controlFocus.OnMouseLeave(e);
                return true;
            }
            else if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;
            if (controlMouseOver != null)
            {
                controlMouseOver.OnMouseLeave(e);
                return true;
            }

            return LuaMouseLeaveEvent(e);
        }

        /// <summary>
        /// A release of the matching button (any button when EventMouseButton is None) ends a
        /// header drag and stops there. Otherwise the hovered control gets the release, and failing
        /// that the Lua handler decides.
        /// </summary>
        public override bool OnMouseUp(MouseEventArgs e)
        {
            if (!IsUsingMouse)
                return false;

            if (!CanRender)
                return false;

            if (CaptionHeight > 0 && (EventMouseButton == MouseButtons.None || e.Button == EventMouseButton))
            {
                if (isDragging)
                {
                    isDragging = false;
                    return true;
                }
            }

            if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;
            if (controlMouseOver != null)
            {
                controlMouseOver.OnMouseUp(e);
                return true;
            }

       
            return LuaMouseUpEvent(e);
        }

        /// <summary>
        /// Ignores everything while minimized. It first delivers a pending controller press to the
        /// first ActionController of exactly that type whose HotKey equals the last controller
        /// button ID. It then delivers a release: a controller marked Hit whose key is no longer
        /// pressed is unmarked, and the recorded button ID is reset to -1. A press that is still
        /// pending can finally go to the focused control's keyboard handling.
        /// </summary>
        public bool MessageProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam,
            IntPtr lParam)
        {
            if (IsMinimized)
                return false;

            if (Engine.Interface.XButtonIsDown) //Xbox Controls
            {
                foreach (object control in controlList)
                {
                    if (control != null)
                        if (control.GetType() == System.Type.GetType("Common.UI.ActionController"))
                        {
                            ActionController ptr = control as ActionController;
                            if ((int)ptr.HotKey == Engine.Interface.LastControllerButtonID)
                            {
                                ptr.OnHotKeyUp();
                                ptr.OnButtonDown();
                                // Taken once: the messages until the next poll do not repeat it.
                                Engine.Interface.XButtonIsDown = false;
                                return true;
                            }
                        }
                }
            }

            // Runs only when a button ID is recorded and no press is pending, meaning it reacts to
            // releases only.
            if (Engine.Interface.LastControllerButtonID != -1 && !Engine.Interface.XButtonIsDown)
            {
                foreach (object control in controlList)
                {
                    if (control is ActionController)
                    {
                        ActionController controller = control as ActionController;
                        if (controller != null && controller.GetType() == System.Type.GetType("Common.UI.ActionController"))
                        {
                            if (controller.Hit && !Engine.Interface.pressed[(int)controller.HotKey])
                            {
                                controller.Hit = false;
                                controller.OnButtonUp();
                                Engine.Interface.LastControllerButtonID = -1;
                                Engine.Interface.XButtonIsDown = false;
                                return true;
                            }
                        }
                    }
                }
            }

            // A controller button that went down reaches the focused control once.
            if (Engine.Interface.XButtonIsDown)
            {
                if (controlFocus != null && controlFocus.HandleKeyboard(msg, wParam, lParam))
                {
                    Engine.Interface.XButtonIsDown = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a drag only when a caption exists, the button matches (any button when
        /// EventMouseButton is None), no drag is running, and the press is in the header (y below
        /// 0). It records the grab point, can bring the dialog to the front, and, when IsHandled is
        /// set, moves matching backpack entries to the end of the container.
        /// </summary>
        bool headerMouseDown(MouseEventArgs e)
        {
            if (CaptionHeight > 0 && (EventMouseButton == MouseButtons.None || e.Button == EventMouseButton))
            {
                if (!isDragging)
                {
                    int mouseX = e.Location.X;
                    int mouseY = e.Location.Y;
                    if (mouseY < 0)
                    {
                        offGrabX = mouseX;
                        offGrabY = mouseY;
                        isDragging = true;
                        if (SendToFront)
                            BringToFront();

                        if (IsHandled)
                        {
                            for (int i = 0; i < Engine.GameBoard.Player.Backpacks.Container.Count; i++)
                            {
                                if (Engine.GameBoard.Player.Backpacks.Container[i].DialogID == this.ID)
                                {
                                    Backpack dial = Engine.GameBoard.Player.Backpacks.Container[i];
                                    Engine.GameBoard.Player.Backpacks.Container.Remove(dial);
                                    Engine.GameBoard.Player.Backpacks.Container.Add(dial);
                                }
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The order is header drag, then the hovered control, then the Lua handler. The pointer is
        /// hit-tested again only when nothing valid is hovered, so a press usually goes to whatever
        /// the last mouse move found.
        /// </summary>
        public override bool OnMouseDown(MouseEventArgs e)
        {
            if (!IsUsingMouse)
                return false;

            if (!CanRender)
                return false;

            if (headerMouseDown(e))
                return true;

            if (controlMouseOver != null)
                if (!controlMouseOver.Enabled || !controlMouseOver.Visible)
                    controlMouseOver = null;
            if (controlMouseOver == null)
                declareControl(e);

            if (controlMouseOver != null)
            {
                controlMouseOver.OnMouseDown(e);
                return true;
            }

            return LuaMouseDownEvent(e);
        }

        #endregion

        #region Lua Events

        /// <summary>
        /// The Lua text from Args.Key is placed before the stored script and run as one string. The
        /// method returns true whenever a script is set, even an empty one.
        /// </summary>
        public bool LuaKeyDownEvent(KeyEventArgs e)
        {
            if (LuaKeyDown != null)
            {
                Engine.Scripting.DoString(Args.Key(this, e) + LuaKeyDown);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as LuaKeyDownEvent, using the key-up script.
        /// </summary>
        public bool LuaKeyUpEvent(KeyEventArgs e)
        {
            if (LuaKeyUp != null)
            {
                Engine.Scripting.DoString(Args.Key(this, e) + LuaKeyUp);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern, but the prefix comes from Args.KeyPress for character input.
        /// </summary>
        public bool LuaKeyPressEvent(KeyPressEventArgs e)
        {
            if (LuaKeyPress != null)
            {
                Engine.Scripting.DoString(Args.KeyPress(this, e) + LuaKeyPress);
                return true;
            }
            return false;
        }

        #endregion

        #endregion
        #endregion
        #endregion
    }
}
