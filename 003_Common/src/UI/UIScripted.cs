/*
 * Exposes the engine's dialog user interface to scripts: it keeps an ordered list of dialogs,
 * builds dialogs and their controls, passes window messages and gamepad state to them and draws
 * them. Scripts name a dialog by the ID AddDialog returned, which DialogIndexFromID turns into
 * that dialog's current place in the list, and name a control by the ID its dialog's NextID gave
 * it. List order is stacking order: Draw paints from first to last, while OnMsgProc and
 * DialogFromLocation search from last to first, so the last dialog is on top. Script strings
 * stored on controls run through Engine.Scripting.DoString from the private handlers when a
 * control raises the matching event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

using Microsoft.DirectX.Direct3D;
using LESprite;
using LEError;
using Common.EditorClasses;
using LEIO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Common.Class;

namespace Common.UI
{
    public partial class UIScripted : ScriptedClass
    {
        /// <summary>
        /// Backing list for Dialog. Index 0 is drawn first and sits at the back; the last index is
        /// drawn last and gets window messages first.
        /// </summary>
        List<Dialog> d = new List<Dialog>();
        /// <summary>
        /// Lock object for the Dialog property. The lock covers only reading or replacing the list
        /// reference; Add, Remove, indexing and Count on the returned list all run outside it.
        /// </summary>
        string key = "keyD";

        public List<Dialog> Dialog
        {
            get
            {
                lock (key)
                {
                    return d;
                }
            }
            set
            {
                lock (key)
                {
                    // Replacing the list does not reset nextdialogID, so IDs handed out later
                    // still never repeat earlier ones.
                    d = value;
                }
            }
        }
         /// <summary>
         /// ID of the dialog last passed to SetDialogFocus; -1 until that method first runs.
         /// </summary>
         public int DialogOnId = -1;



        /// <summary>
        /// Ignores its arguments and always reports the move as not handled.
        /// </summary>
        public bool Mouse_Move(bool _leftDown, bool _rightDown, Point _mouseLocation)
        {
            return false;
        }
        /// <summary>
        /// Offers a window message to the dialogs from the top of the stack down and stops at the
        /// first one whose MessageProc returns true. Disabled, hidden and IsHandled dialogs are
        /// passed over. Example: with dialogs at indexes 0, 1 and 2, where 2 is hidden and 1
        /// handles the message, index 0 is never asked and true is returned.
        /// </summary>
        public bool OnMsgProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
        {
            bool handled = false;
            // Walking backwards makes the topmost dialog, the last in the list, see the message
            // first.
            for (int i = this.Dialog.Count - 1; i > -1; i--)
            {
                // An exception from any one dialog is reported, and the search moves on to the
                // dialog beneath it.
                try
                {
                if ((Dialog[i].Enabled) && (Dialog[i].Visible) && (Dialog[i].IsHandled == false))
                {
                    handled = this.Dialog[i].MessageProc(hWnd, msg, wParam, lParam);
                    if (handled == true)
                    {
                        return handled;
                    }
                }
                }
                catch (Exception E)
                {
                    new Trow("Error handling a dialog message.", E);
                }
            }


            // Reached only when no eligible dialog handled the message, including when the list is
            // empty.
            return false;
        }

        /// <summary>
        /// Tears down the whole UI: framework timers are cleared, then each dialog loses its input
        /// flags, controls, elements and texture and is dropped, then the player's backpacks,
        /// equipment and spell books are emptied. An exception stops the teardown at that step and
        /// is reported through Trow, so later steps do not run.
        /// </summary>
        public void Clear()
        {
            try
            {
                Engine.Framework.Timers.Clear();

                // Going from the end means removing entry i never shifts an entry the loop has yet
                // to visit.
                for (int i = this.Dialog.Count - 1; i > -1; i--)
                {
                    // The same teardown sequence as RemoveDialog; when one changes, the other has
                    // to change with it to keep the two in step.
                    this.Dialog[i].IsMinimized = true;
                    this.Dialog[i].IsUsingKeyboard = false;
                    this.Dialog[i].IsUsingMouse = false;
                    this.Dialog[i].IsUsingNonUserEvents = false;
                    this.Dialog[i].RemoveAllControls();
                    this.Dialog[i].RemoveAllElements();
                    this.Dialog[i].ClearTexture();

                    this.Dialog.Remove(Dialog[i]);
                }

                // Empties whatever the loop left in the list.
                Dialog.Clear();

                // These player collections are emptied by every Clear, so Load with _clear set
                // also empties them.
                Engine.GameBoard.Player.Backpacks.Clear();
                Engine.GameBoard.Player.Equipment.Clear();
                Engine.GameBoard.Player.SpellBooks.Clear();

                // Blocks the calling thread for 20 milliseconds once the teardown is complete.
                Thread.Sleep(20);
            }
            catch (Exception E)
            {
                new Trow("Error clearing UI objects.", E);
            }
        }

        /// <summary>
        /// Turns colour components or a colour name into one ARGB int. A non-empty name wins and
        /// the four numbers are then ignored; Color.FromName gives 0 for an unknown name. Example:
        /// ("", 255, 255, 0, 0) gives 0xFFFF0000, which is -65536 as an int. A null name throws at
        /// Length, and a component outside 0 to 255 makes Color.FromArgb throw ArgumentException.
        /// </summary>
        public int ARGB(int a, int r, int g, int b, string _colorName)
        {
            if (_colorName.Length > 0)
            {
                return Color.FromName(_colorName).ToArgb();
            }
            return Color.FromArgb(a, r, g, b).ToArgb();
        }

        /// <summary>
        /// Moves focus to one control of a dialog. ClearFocus, controlMouseDown and controlFocus
        /// are static on Dialog, so a single focus is shared by all dialogs. The chosen control
        /// receives OnFocusOut and then OnFocusIn, in that order. An unknown dialog ID gives index
        /// -1, and the list indexer then throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetDialogFocus(int _dialogID, int _control)
        {
            DialogOnId = _dialogID;
            Common.UI.Dialog.ClearFocus();
            Common.UI.Dialog.controlMouseDown = this.Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_control);
            Common.UI.Dialog.controlFocus = this.Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_control);
            Common.UI.Dialog.controlFocus.OnFocusOut();
            Common.UI.Dialog.controlFocus = this.Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_control);
            Common.UI.Dialog.controlFocus.OnFocusIn();
        }



        /// <summary>
        /// Runs a script file as the new UI, optionally after Clear. Files whose name does not
        /// contain ".vlua" also pause the framework through Pause(true, false), and the framework
        /// timer is reset last of all.
        /// </summary>
        public void Load(string _scriptFileName, bool _clear)
        {
            if (_clear) Clear();
            // The state becomes GUI before the script runs, so a map the script starts loading
            // (Gameboard.LoadMap) puts the engine in play however soon it is loaded.
            Engine.CurrentState = Engine.State.GUI;
            Engine.Scripting.LoadFromFile(_scriptFileName);
            // The match is case-insensitive and may fall anywhere in the name: "Menu.VLUA" and
            // "menu.vlua.old" skip the pause, while "menu.lua" pauses.
            if (!_scriptFileName.ToLowerInvariant().Contains(".vlua"))
            { Engine.Framework.Pause(true, false); }

            FrameworkTimer.Reset();
        }
        /// <summary>
        /// Like the other accessors below that index the list without a check, an unknown dialog ID
        /// gives index -1 here, and List&lt;T&gt; throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetDialogCanRender(int _dialogID, bool value)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].CanRender = value;
        }
        /// <summary>
        /// Reads the label's Text property directly, whereas GetLabelText goes through GetTextCopy.
        /// </summary>
        public string GetText(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).Text;
        }


        /// <summary>
        /// Paints the dialogs in list order so that later ones cover earlier ones. Null entries and
        /// IsHandled dialogs are skipped, and unlike OnMsgProc no Enabled or Visible test is made
        /// here. One try covers the whole loop, so an exception in one dialog stops the rest from
        /// drawing for that frame and is reported together with the current engine state.
        /// </summary>
        public void Draw(float _elapsedTime)
        {
            try
            {
                for (int i = 0; i < this.Dialog.Count; i++)
                {
                    if (this.Dialog[i] != null)
                    {
                        if ( Dialog[i].IsHandled == false)
                        {
                            this.Dialog[i].OnRender(_elapsedTime, true, Engine.Framework.Device);
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Error.EthierError("Unknown error occurred while drawing the user interface. (State: " + Engine.CurrentState.ToString() + ")",
                 E, true, "UI Draw Error", false);
            }
        }

        /// <summary>
        /// Returns _n unchanged when no dialog or control uses it yet, or else _n with the smallest
        /// unused number appended. Example: if "dialog" and "dialog0" are both taken, the result is
        /// "dialog1".
        /// </summary>
        string newName(string _n)
        {
            if (nameUsed(_n) == false)
            {
                return _n;
            }

            // Numbering starts at 0, so the first copy of a name gets the suffix "0" and not "1".
            int A = 0;
            while (nameUsed(_n + A.ToString()) == true)
            {
                A += 1;
            }
            return _n + A.ToString();
        }







        /// <summary>
        /// True when any non-null dialog, or any non-null control in any dialog's controlList, has
        /// exactly this name. The comparison is ordinal and case-sensitive, and the cost grows with
        /// the total number of controls, which newName may pay once per candidate suffix.
        /// </summary>
        private bool nameUsed(string _name)
        {
            foreach (Dialog p in Dialog)
            {
                if (p != null)
                {
                    if (p.Name == _name)
                        return true;
                    for (int i = 0; i < p.controlList.Count; i++)
                    {
                        if (p.controlList[i] != null)
                        {
                            // Every entry in controlList is cast to Control, so every control has
                            // to derive from it.
                            if (((Control)p.controlList[i]).Name == _name)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Next dialog ID to hand out. It only grows, even across RemoveDialog and Clear, so a
        /// stale ID held by a script never reaches a newer dialog.
        /// </summary>
        int nextdialogID = 0;

        /// <summary>
        /// Builds a dialog, gives it the next ID, places it on top of the stack and returns that
        /// ID. The four corner colours and the caption colour are ARGB ints, so 0 gives a fully
        /// transparent corner. Visible is always set to true, and the name is made unique through
        /// newName.
        /// </summary>
        public int AddDialog(
            string _name,
            int _x,
            int _y,
            int _width,
            int _height,
             bool _fullscreen,
            int topLeft,
            int topRight,
            int bottomLeft,
            int bottomRight,
            int _captionHeight,
            int _captionColor,
             string _cpationText,
           int _captionTextColor,

            bool _minimized,
             bool _mouse,
             bool _keyboard,
             bool _allowMove,
            bool _xBoxController,
             string _fontFamily,
             int _fontSize,
             bool _bold,
             bool _italic)
        {
            Dialog A = new Dialog(Engine.Framework);
            // The ID is taken before the counter moves on, so nextdialogID - 1 in the return
            // equals A.ID.
            A.ID = nextdialogID;
            nextdialogID += 1;

            A.SetLocation(_x, _y);
            A.SetSize(_width, _height);
            // Example: when a dialog named "menu" already exists, this one becomes "menu0".
            A.Name = newName(_name);
            A.Fullscreen = _fullscreen;
            A.SetCaptionText(_cpationText, _captionTextColor);
            // Color.FromArgb(int) reads alpha from the top byte; -16777216 (0xFF000000) is opaque
            // black.
            A.HeaderColor = Color.FromArgb(_captionColor);
            A.CaptionHeight = _captionHeight;
            A.IsMinimized = _minimized;
            A.IsUsingMouse = _mouse;
            A.IsUsingKeyboard = _keyboard;
            A.IsUsingXboxControl = _xBoxController;
            A.AllowMove = _allowMove;
            A.Visible = true;
            // Maps the two flags onto the four FontStyle combinations; setFont does the same for
            // controls.
            FontStyle F;
            if (_bold)
            {
                if (_italic) F = FontStyle.Bold | FontStyle.Italic;
                else F = FontStyle.Bold;
            }
            else
            {
                if (_italic) F = FontStyle.Italic;
                else F = FontStyle.Regular;
            }

            // The Font constructor throws ArgumentException for a size of 0 or less. Because
            // nextdialogID was already advanced, that ID is then skipped and no dialog is added.
            A.CaptionFont = new System.Drawing.Font(_fontFamily, _fontSize, F);
            A.SetBackgroundColors(ColorValue.FromArgb(topLeft), ColorValue.FromArgb(topRight), ColorValue.FromArgb(bottomLeft), ColorValue.FromArgb(bottomRight));
            // Appending makes the new dialog the topmost one for both drawing and messages.
            this.Dialog.Add(A);

            return nextdialogID - 1;
        }

        /// <summary>
        /// Returns the first non-null dialog with this ID, or null. It is the only lookup here that
        /// gives back the dialog itself rather than a position in the list.
        /// </summary>
        public Dialog DialogFromID(int _id)
        {
            for (int i = 0; i < Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                {
                    if (Dialog[i].ID == _id)
                    {
                        return Dialog[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Position of the dialog with this ID, or -1 when none has it. The position changes
        /// whenever dialogs are reordered or removed, so it is looked up afresh on each call and
        /// never kept between them.
        /// </summary>
        public int DialogIndexFromID(int _id)
        {
            for (int i = 0; i < Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                {
                    if (Dialog[i].ID == _id)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// First dialog whose Name matches exactly (ordinal and case-sensitive), or -1 when none
        /// does.
        /// </summary>
        public int DialogIndexFromName(string _name)
        {
            for (int i = 0; i < Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                {
                    if (Dialog[i].Name == _name)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns the ID of the topmost dialog whose rectangle, built from Location and Size,
        /// contains the point according to MouseHit, or -1 when none does. Only position and size
        /// count here; Visible and Enabled play no part in the test.
        /// </summary>
        public int DialogFromLocation(Point _mouseLoc)
        {
            MouseCollision collision = new MouseCollision();

            for (int i = Dialog.Count - 1; i > -1; i--)
            {
                if (collision.MouseHit(_mouseLoc, new Rectangle(Dialog[i].Location.X, Dialog[i].Location.Y, Dialog[i].Size.Width, Dialog[i].Size.Height)))
                {
                    return Dialog[i].ID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves the dialog to the end of the list, so it is drawn last and asked first for
        /// messages, while the others keep their order. Example: [A, B, C] with A brought to the
        /// front becomes [B, C, A]. An unknown ID changes nothing.
        /// </summary>
        public void DialogBringToFront(int id)
        {
            for (int i = 0; i < this.Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                {
                    if (Dialog[i].ID == id)
                    {
                        Dialog D = Dialog[i];
                        Dialog.RemoveAt(i);
                        Dialog.Add(D);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the dialog to index 0 by swapping it with each of its predecessors in turn, so the
        /// rest keep their order. Example: [A, B, C] with C sent back becomes [A, C, B] and then
        /// [C, A, B].
        /// </summary>
        public void DialogSendToBack(int id)
        {
            for (int i = 0; i < Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                {
                    if (Dialog[i].ID == id)
                    {
                        for (int j = i; j > 0; j--)
                        {
                            Dialog d = Dialog[j - 1];
                            Dialog[j - 1] = Dialog[j];
                            Dialog[j] = d;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tears down one dialog as Clear does and drops it from the list. Unlike most accessors
        /// here, an unknown ID is ignored rather than throwing.
        /// </summary>
        public void RemoveDialog(int id)
        {
            int d = this.DialogIndexFromID(id);
            if (d != -1)
            {
                this.Dialog[d].IsMinimized = true;
                this.Dialog[d].IsUsingKeyboard = false;
                this.Dialog[d].IsUsingMouse = false;
                this.Dialog[d].IsUsingNonUserEvents = false;
                this.Dialog[d].RemoveAllControls();
                this.Dialog[d].RemoveAllElements();
                this.Dialog[d].ClearTexture();

                // Removes by object, which takes out the first entry equal to it.
                this.Dialog.Remove(Dialog[d]);


            }
        }

        /// <summary>
        /// The Count check makes the call do nothing on an empty list; with dialogs present, an
        /// unknown ID still indexes at -1 and throws. A hidden dialog is passed over by OnMsgProc.
        /// </summary>
        public void SetDialogVisible(int _dialogID, bool _visible)
        {
            if (Dialog.Count > 0)
                this.Dialog[this.DialogIndexFromID(_dialogID)].Visible = _visible;
        }

        public bool GetDialogVisible(int _dialogID)
        {
            return this.Dialog[this.DialogIndexFromID(_dialogID)].Visible;
        }


        /// <summary>
        /// The same Count guard as SetDialogVisible, with the same behaviour for an unknown ID.
        /// </summary>
        public void SetDialogLocation(int _dialogID, int _x, int _y)
        {
            if (Dialog.Count > 0)
                Dialog[this.DialogIndexFromID(_dialogID)].SetLocation(_x,_y);
        }
        /// <summary>
        /// The string's format is whatever Dialog.GetLocation builds; GetDialogSize works the same
        /// way through GetSize.
        /// </summary>
        public string GetDialogLocation(int _dialogID)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetLocation();
        }

        /// <summary>
        /// The same Count guard as SetDialogVisible.
        /// </summary>
        public void SetDialogSize(int _dialogID, int _width, int _height)
        {
            if (Dialog.Count > 0)
                Dialog[this.DialogIndexFromID(_dialogID)].SetSize(_width,_height);
        }
        public string GetDialogSize(int _dialogID)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetSize();
        }

        /// <summary>
        /// Applies a style file to a new dialog built with fixed defaults: no caption, mouse,
        /// keyboard and controller on, Arial 24. The engine state stays Loading meanwhile and is
        /// restored afterwards, also when the style file fails to load.
        /// </summary>
        public int AddDialogWithStyle(int _x, int _y, int _width, int _height, string _styleFileName)
        {
            // The state is saved before it is switched to Loading so that the finally block can
            // put it back.
            Engine.State State = Engine.CurrentState;
            Engine.CurrentState = Engine.State.Loading;
            

            try
            {
            // The style is loaded in two steps around AddDialog: S.Load(file) runs before the
            // dialog exists, and the parameterless S.Load() runs once the dialog sits at the end
            // of the list.
            GUISettings S = new GUISettings();
            S.Load(_styleFileName);
            // The fixed name "dialog" goes through newName, so successive styled dialogs are
            // called "dialog", "dialog0", "dialog1" and so on. The corners and the caption colour
            // are all 0, which is transparent.
            int i = this.AddDialog("dialog", _x, _y, _width, _height, false, 0, 0, 0, 0, 0, 0, "",0, false, true, true, false, true, "Arial", 24, false, false);
            S.Load();
            S = null;
            
            // Returning from inside the try still runs the finally block before the caller
            // receives the ID.
            return i;
            }
            finally
            {
                // Put back even when the style file fails to load.
                Engine.CurrentState = State;
            }
        }





        /// <summary>
        /// Sets the caption text with its colour and the caption height, looking the dialog up once
        /// for each.
        /// </summary>
        public void SetDialogCaption(int _id, string _text, int _fontColor, int _height)
        {
            Dialog[this.DialogIndexFromID(_id)].SetCaptionText(_text, _fontColor);
            Dialog[this.DialogIndexFromID(_id)].CaptionHeight = _height;
        }

        public void SetDialogCaptionText(int _id, string _text)
        {
            Dialog[this.DialogIndexFromID(_id)].CaptionText = _text;
        }

        public string GetDialogCaptionText(int _id)
        {
            return Dialog[this.DialogIndexFromID(_id)].CaptionText;
        }

        /// <summary>
        /// A disabled dialog is skipped by OnMsgProc but is still drawn by Draw.
        /// </summary>
        public void SetDialogEnable(int _id, bool _enable)
        {
            Dialog[this.DialogIndexFromID(_id)].Enabled = _enable;
        }

        public bool GetDialogEnable(int _id)
        {
            return Dialog[this.DialogIndexFromID(_id)].Enabled;
        }

        /// <summary>
        /// Stores the resize script string on the dialog; no handler is hooked for it here.
        /// </summary>
        public void SetDialogEvents(int _id, string _resize)
        {
            Dialog[this.DialogIndexFromID(_id)].EventResize = _resize;
        }

        /// <summary>
        /// Centres the dialog in the window using integer division. Example: an 800x600 window and
        /// a 300x101 dialog give x = 400 - 150 = 250 and y = 300 - 50 = 250. A dialog larger than
        /// the window gets a negative position.
        /// </summary>
        public void DialogCenter(int _id)
        {
            Dialog A = Dialog[this.DialogIndexFromID(_id)];
            int x = Engine.Scripted.GetWindowWidth() / 2 - A.Size.Width / 2;
            int y = Engine.Scripted.GetWindowHeight() / 2 - A.Size.Height / 2;
            // Sets Location directly, whereas SetDialogLocation goes through SetLocation.
            A.Location = new Point(x, y);
        }

        /// <summary>
        /// Only "center" and "right" are computed, in any letter case; any other string, "left"
        /// included, puts x at 0. Y is kept. Example: a 1024-wide window and a 200-wide dialog
        /// aligned "right" give x = 824.
        /// </summary>
        public void DialogHAlign(int _id, string _align)
        {
            Dialog A = Dialog[this.DialogIndexFromID(_id)];
            int x = 0; ;
            int y = A.Location.Y;
            switch (_align.ToLowerInvariant())
            {
                case "center":
                    x = Engine.Scripted.GetWindowWidth() / 2 - A.Size.Width / 2;
                    break;
                case "right":
                    x = Engine.Scripted.GetWindowWidth() - A.Size.Width;
                    break;
            }
            A.Location = new Point(x,y);
        }
        /// <summary>
        /// Only "center" and "bottom" are computed; any other string puts y at 0 and X is kept.
        /// Example: a 600-high window and a 100-high dialog aligned "bottom" give y = 500.
        /// </summary>
        public void DialogVAlign(int _id, string _align)
        {
            Dialog A = Dialog[this.DialogIndexFromID(_id)];
            int x = A.Location.X;
            int y = 0; ;
            switch (_align.ToLowerInvariant())
            {
                case "center":
                    y = Engine.Scripted.GetWindowHeight() / 2 - A.Size.Height / 2;
                    break;
                case "bottom":
                    y = Engine.Scripted.GetWindowHeight() - A.Size.Height;
                    break;
            }

            A.Location = new Point(x, y);
        }



        /// <summary>
        /// Passes the call on to the dialog's own control lookup by ID.
        /// </summary>
        public void SetControlEnable(int _dialogID, int _id, bool enable)
        {
            this.Dialog[DialogIndexFromID(_dialogID)].SetControlEnable(_id, enable);
        }

        public void SetControlVisible(int _dialogID, int _id, bool _visible)
        {
            this.Dialog[DialogIndexFromID(_dialogID)].SetControlVisible(_id, _visible);
        }
        public bool GetControlVisible(int _dialogID, int _id)
        {
            return this.Dialog[DialogIndexFromID(_dialogID)].GetControlVisible(_id);
        }



        /// <summary>
        /// Sets one ARGB int per corner, in the order top-left, top-right, bottom-left,
        /// bottom-right.
        /// </summary>
        public void SetDialogColors(int _id, int topLeft, int topRight, int bottomLeft, int bottomRight)
        {
            Dialog[this.DialogIndexFromID(_id)].SetBackgroundColors(ColorValue.FromArgb(topLeft), ColorValue.FromArgb(topRight), ColorValue.FromArgb(bottomLeft), ColorValue.FromArgb(bottomRight));
        }




        /// <summary>
        /// Wraps the colour in a BlendColor and sets it on the dialog's default Label element at
        /// index 0; existing controls are not touched by this call.
        /// </summary>
        public void SetDialogFontColor(int _dialogID, int _fontColor)
        {
            BlendColor aa = new BlendColor();
            aa.Initialize(ColorValue.FromColor(Color.FromArgb(_fontColor)));
            Dialog[this.DialogIndexFromID(_dialogID)].GetDefaultElement(ControlType.Label, 0u).FontColor = aa;
        }
        /// <summary>
        /// Gives back the Current colour of that same default element as an ARGB int.
        /// </summary>
        public int GetDialogFontColor(int _dialogID)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetDefaultElement(ControlType.Label, 0u).FontColor.Current.ToArgb();
        }
        public string GetDialogLastKeyPressedName(int _dialogID)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].LastKeyPressedString;
        }
        /// <summary>
        /// The dialog ID is not used: the ID returned is the one recorded for the whole class by
        /// the gamepad handlers. The name getter below works the same way.
        /// </summary>
        public int GetDialogLastControllerButtonPressedID(int _dialogID)
        {
            return LastControllerButtonID;
        }
        public string GetDialogLastControllerButtonPressedName(int _dialogID)
        {
            return LastControllerButtonPressed;
        }
        /// <summary>
        /// Written only when a press is reported, never on a release. Example: press A (name "A",
        /// ID 0), press B (name "B", ID 1), then release A: the ID becomes 0 while the name stays
        /// "B".
        /// </summary>
        public string LastControllerButtonPressed;
        /// <summary>
        /// The value is one of the IDs that MsgControllerProc assigns: 0 to 10 for buttons, 11 to
        /// 14 for the DPad, 15 and 16 for the triggers.
        /// </summary>
        public int LastControllerButtonID;
        /// <summary>
        /// True after a reported press, false after a release or a poll in which nothing was
        /// reported.
        /// </summary>
        public bool XButtonIsDown;
        /// <summary>
        /// Per-button latch indexed by controller button ID. It is true from a reported press until
        /// that button's release, and while it is true a held button reports no further presses
        /// unless its turbo flag is set.
        /// </summary>
        public bool[] pressed = new bool[20];


        /// <summary>
        /// Clearing the latch makes the next poll that still finds the button held report a fresh
        /// press. An ID outside 0 to 19 throws IndexOutOfRangeException.
        /// </summary>
        public void setPressedFalse(int id)
        {
            this.pressed[id] = false;
        }
        /// <summary>
        /// Buttons flagged here report a press on every poll while held, rather than once. setTurbo
        /// only ever sets a flag to true.
        /// </summary>
        bool[] turbo = new bool[20];
        public void setTurbo(int _id)
        {
            turbo[_id] = true;
        }

        /// <summary>
        /// One flag for each key code from 0 to 255, which setKeyTurbo sets to true.
        /// </summary>
        public bool[] turboKey = new bool[256];
        public void setKeyTurbo(int _id)
        {
            turboKey[_id] = true;
        }
        public void SetVibration(float _left, float _right)
        {
            // The literal 0 converts to the first PlayerIndex, the same controller every gamepad
            // read in this class uses. XNA takes a value from 0 to 1 for each motor.
            Microsoft.Xna.Framework.Input.GamePad.SetVibration(0, _left, _right);
        }
        public bool IsConnected()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).IsConnected;
        }

        /// <summary>
        /// XNA gives each stick axis in -1 to 1, with positive Y meaning up; this returns the
        /// length of that vector.
        /// </summary>
        public float ThumbLeftLenght()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).ThumbSticks.Left.Length();
        }

        public float ThumbLeftX()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).ThumbSticks.Left.X;
        }

        public float ThumbLeftY()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).ThumbSticks.Left.Y;
        }

        /// <summary>
        /// Atan2 is given (x, y), the reverse of the usual (y, x), so the angle runs from straight
        /// up towards positive X. Up (0, 1) gives 0, right gives about 1.571, down gives about
        /// 3.142, left gives about -1.571, and a centred stick gives 0. X and Y come from two
        /// separate GetState polls.
        /// </summary>
        public float ThumbLeftRad()
        {
            float xx = ThumbLeftX();
            float yy = ThumbLeftY();
            return (float)System.Math.Atan2(xx, yy);
        }

        /// <summary>
        /// The same angle convention as ThumbLeftRad, applied to the right stick.
        /// </summary>
        public float ThumbRightRad()
        {
            float xx = ThumbRightX();
            float yy = ThumbRightY();
            return (float)System.Math.Atan2(xx, yy);
        }

        public float ThumbRightLenght()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).ThumbSticks.Right.Length();
        }

        public float ThumbRightX()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).ThumbSticks.Right.X;
        }

        public float ThumbRightY()
        {
            return Microsoft.Xna.Framework.Input.GamePad.GetState(0).ThumbSticks.Right.Y;
        }





        /// <summary>
        /// Edge detection for one digital button. A press not yet latched, or any press while turbo
        /// is set, latches the button, records its name and ID and returns true. Releasing a
        /// latched button clears the latch and records only the ID. Both paths bring the window
        /// form to the front; a held button that is already latched returns false.
        /// </summary>
        bool xButtonHit(Microsoft.Xna.Framework.Input.GamePadState currentState, Microsoft.Xna.Framework.Input.ButtonState _button, string _name, int _catID, int _buttonID)
        {
            if (_button == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
            {
                // Example: A held across three polls returns true, false, false; with turbo[0] set
                // it returns true on all three.
                if (pressed[_buttonID] == false || turbo[_buttonID])
                {
                    pressed[_buttonID] = true;

                    LastControllerButtonPressed = _name;
                    LastControllerButtonID = _buttonID;
                    XButtonIsDown = true;
                    Engine.Framework.WindowForm.BringToFront();
                    return true;
                }
            }
            else
                if (_button == Microsoft.Xna.Framework.Input.ButtonState.Released)
                {
                    // Only a latched button produces a release, so a button that was never
                    // reported as pressed is ignored when it comes up.
                    if (pressed[_buttonID] == true)
                    {
                        pressed[_buttonID] = false;
                        LastControllerButtonID = _buttonID;
                        XButtonIsDown = false;
                        Engine.Framework.WindowForm.BringToFront();
                    }
                }
            return false;
        }
        /// <summary>
        /// Last analog trigger values seen, so each trigger acts only when its value changes.
        /// leftLastVal is also written by xStick.
        /// </summary>
        float rightLastVal = 0f;
        float leftLastVal = 0f;
        int lastLeftStick = 0;

        /// <summary>
        /// Acts only when the right trigger's value differs from the last one seen; a non-zero
        /// value is a press and 0 is a release. Example: 0, 0.3, 0.3, 0 over four polls gives true
        /// with TriggerRight = 0.3 on the second poll, nothing on the third, and TriggerRight = 0
        /// with the latch cleared on the fourth. Going from 0.3 to 0.6 counts as another press.
        /// Turbo flags are not consulted.
        /// </summary>
        bool xTriggerButtonHit(Microsoft.Xna.Framework.Input.GamePadState currentState, float _value, int _id, string _name, int _catID)
        {
            if (_value != rightLastVal)
            {
                // Stored before the branch, so both the press path and the release path update the
                // remembered value.
                rightLastVal = _value;
                if (_value > 0f)
                {
                    // The value goes into the script as Lua source, e.g. "TriggerRight = 0.5", with
                    // the invariant culture's decimal point.
                    Engine.Scripting.DoString("TriggerRight = " + _value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // Held until the value goes back to 0, so a controller sees no release before.
                    pressed[_id] = true;
                    LastControllerButtonPressed = _name;
                    LastControllerButtonID = _id;
                    XButtonIsDown = true;
                    Engine.Framework.WindowForm.BringToFront();
                    return true;
                }
                else
                {
                    // The script sees TriggerRight drop back to 0 on release.
                    Engine.Scripting.DoString("TriggerRight = " + _value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    pressed[_id] = false;
                    LastControllerButtonID = _id;
                    XButtonIsDown = false;
                    Engine.Framework.WindowForm.BringToFront();
                }
            }
            return false;
        }
        /// <summary>
        /// The same change-driven logic as xTriggerButtonHit, for the left trigger, using
        /// leftLastVal and TriggerLeft.
        /// </summary>
        bool xTriggerButtonHitLeft(Microsoft.Xna.Framework.Input.GamePadState currentState, float _value, int _id, string _name, int _catID)
        {
            if (_value != leftLastVal)
            {
                leftLastVal = _value;
                if (_value > 0f)
                {
                    Engine.Scripting.DoString("TriggerLeft = " + _value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    pressed[_id] = true;
                    LastControllerButtonPressed = _name;
                    LastControllerButtonID = _id;
                    XButtonIsDown = true;
                    Engine.Framework.WindowForm.BringToFront();
                    return true;
                }
                else
                {
                    Engine.Scripting.DoString("TriggerLeft = " + _value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    pressed[_id] = false;
                    LastControllerButtonID = _id;
                    XButtonIsDown = false;
                    Engine.Framework.WindowForm.BringToFront();
                }
            }
            return false;
        }

        /// <summary>
        /// Reports a press for any non-zero stick vector on each call, with no latch on pressed,
        /// and overwrites leftLastVal, the value that xTriggerButtonHitLeft compares against.
        /// </summary>
        bool xStick(Microsoft.Xna.Framework.Input.GamePadState currentState, Microsoft.Xna.Framework.Vector2 _value, int _id, string _name, int _catID)
        {
            leftLastVal = _value.Length();
            if (_value.Length() > 0f)
            {
                LastControllerButtonPressed = _name;
                LastControllerButtonID = _id;
                XButtonIsDown = true;
                Engine.Framework.WindowForm.BringToFront();
                return true;
            }
            else
            {
                if (_value.Length() != leftLastVal)
                {
                    Engine.Scripting.DoString("StickLeft = " + _value.Length().ToString(System.Globalization.CultureInfo.InvariantCulture));
                    pressed[_id] = false;
                    LastControllerButtonID = _id;
                    XButtonIsDown = false;
                    Engine.Framework.WindowForm.BringToFront();
                }
            }
            return false;
        }
        /// <summary>
        /// Polls the controls in a fixed order and stops at the first one that reports a press, so
        /// presses further down the list wait for later polls. It returns false when a press was
        /// reported and true when none was. Example: A and X pressed together report A (ID 0) on
        /// the first poll; on the second poll A is latched and X (ID 9) is reported.
        /// </summary>
        public bool MsgControllerProc(Microsoft.Xna.Framework.Input.GamePadState currentState)
        {
            if (xButtonHit(currentState, currentState.Buttons.A, "A", 0,0)) return false;
            if (xButtonHit(currentState, currentState.Buttons.B, "B", 0,1)) return false;
            if (xButtonHit(currentState, currentState.Buttons.Back, "Back", 0,2)) return false;
            if (xButtonHit(currentState, currentState.Buttons.BigButton, "Big Button", 0,3)) return false;
            if (xButtonHit(currentState, currentState.Buttons.LeftShoulder, "Left Shoulder", 0,4)) return false;
            if (xButtonHit(currentState, currentState.Buttons.LeftStick, "Left Stick", 0,5)) return false;
            if (xButtonHit(currentState, currentState.Buttons.RightShoulder, "Right Shoulder", 0,6)) return false;
            if (xButtonHit(currentState, currentState.Buttons.RightStick, "Right Stick", 0, 7)) return false;
            if (xButtonHit(currentState, currentState.Buttons.Start, "Start", 0,8)) return false;
            if (xButtonHit(currentState, currentState.Buttons.X, "X", 0,9)) return false;
            if (xButtonHit(currentState, currentState.Buttons.Y, "Y", 0,10)) return false;

            // DPad directions use IDs 11 to 14, after the 11 face and shoulder buttons.
            if (xButtonHit(currentState, currentState.DPad.Down, "DPad Down", 1, 11)) return false;
            if (xButtonHit(currentState, currentState.DPad.Up, "DPad Up", 1, 12)) return false;
            if (xButtonHit(currentState, currentState.DPad.Left, "DPad Left", 1, 13)) return false;
            if (xButtonHit(currentState, currentState.DPad.Right, "DPad Right", 1, 14)) return false;


            // The analog triggers use IDs 15 and 16 and are checked last.
            if (xTriggerButtonHitLeft(currentState, currentState.Triggers.Left, 15, "Left Trigger", 2)) return false;
            if (xTriggerButtonHit(currentState, currentState.Triggers.Right, 16, "Right Trigger", 2)) return false;

            // Reached only when no control reported a press during this poll.
            XButtonIsDown = false;
            return true;
        }

        public int GetDialogLastKeyPressedID(int _dialogID)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].LastKeyPressedNumber;
        }
        public void SetDialogColor(int _id, int _color)
        {
            Dialog[this.DialogIndexFromID(_id)].SetBackgroundColors(ColorValue.FromArgb(_color));
        }
        /// <summary>
        /// Always sets font slot 0 with normal weight; bold and italic cannot be chosen through
        /// this call.
        /// </summary>
        public void SetDialogFont(int _dialogID, string _faceName, uint _size)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].SetFont(0, _faceName, _size, FontWeight.Normal);
        }



        /// <summary>
        /// Adds a button and returns its ID within the dialog. The key code becomes the button's
        /// Keys hotkey, and the navigation index is cast to uint, so -1 becomes 4294967295. The
        /// font colour is set here and then again, to the same value, inside setFont.
        /// </summary>
        public int AddButton(
            string _name,
            int _dialogID,
            string _text,
        int _x,
        int _y,
        int _width,
        int _height,
            int Key,
            int vAlign,
            int hAlign,
            int _navIndex,
            bool _navStop,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            // NextID is read first and handed to AddButton as the new control's ID; the same value
            // is returned to the script.
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            Button A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddButton(id, _text, _x, _y, _width, _height, (Keys)Key, false);
            A.NavigationIndex = (uint)_navIndex;
            A.NavigationStop = _navStop;
            A.FontColor = Color.FromArgb(_fontColor);

            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            // setVisualControl runs last, so its name, alignment and Location override anything
            // the dialog's AddButton set.
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id; 
        }



        /// <summary>
        /// Works on any text control; the int is cast to Keys, so 65 becomes Keys.A.
        /// </summary>
        public void SetHotKey(int _dialogID, int objectID, int _key)
        {
            this.Dialog[this.DialogIndexFromID(_dialogID)].GetTextControl(objectID).Hotkey = (Keys)_key;
        }
        public void DialogSetShowHotKeys(int _dialogID, bool _show)
        {
            this.Dialog[DialogIndexFromID(_dialogID)].ShowHotKeys = _show;
        }



        /// <summary>
        /// Hooks only the script strings that are non-null and non-empty, so an empty string leaves
        /// that event unhooked. Setting an event again replaces its script; its handler is hooked once.
        /// </summary>
        void setCommonEvents(Control _control,
                 string _luaMouseMove,
                  string _luaMouseDown,
                   string _luaMouseUp    )
        {
            // The same hooks as with enter and leave scripts, with none given.
            setCommonEvents(_control, _luaMouseMove, _luaMouseDown, _luaMouseUp, null, null);
        }
        /// <summary>
        /// Looks up the control and passes all five scripts on. A null or empty argument leaves
        /// that event's current script and handler as they were.
        /// </summary>
        public void SetEvents(int _dialogID, int _control,
            string _luaMouseMove,
            string _luaMouseDown,
            string _luaMouseUp,
            string _luaMouseEnter,
            string _luaMouseLeave)
        {
            setCommonEvents(
                     Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_control),
                      _luaMouseMove,
                      _luaMouseDown,
                      _luaMouseUp,
                      _luaMouseEnter,
                      _luaMouseLeave
                      );

        }
        /// <summary>
        /// The cast throws InvalidCastException when the control is not a ControlChanged.
        /// </summary>
        public void SetEventsChanged(int _dialogID, int _control,
            string _luaMouseMove,
            string _luaMouseDown,
            string _luaMouseUp,
            string _luaMouseEnter,
            string _luaMouseLeave,
            string _luaChanged
            )
        {
            setCommonEvents((ControlChanged)Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_control),//set common events
                      _luaMouseMove,
                      _luaMouseDown,
                      _luaMouseUp,
                      _luaMouseEnter,
                      _luaMouseLeave,
                      _luaChanged
                      );

        }
        /// <summary>
        /// The cast throws InvalidCastException when the control is not a Checkbox. Checked and
        /// unchecked scripts get their own handlers, OnChecked and OnUnchecked.
        /// </summary>
        public void SetEventsChecked(int _dialogID, int _control,
            string _luaMouseMove,
            string _luaMouseDown,
            string _luaMouseUp,
            string _luaMouseEnter,
            string _luaMouseLeave,
            string _luaChanged,
            string _checked,
            string _unchecked
            )
        {
            setCommonEvents((Checkbox)Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_control),//set common events
                      _luaMouseMove,
                      _luaMouseDown,
                      _luaMouseUp,
                      _luaMouseEnter,
                      _luaMouseLeave,
                      _luaChanged,
                       _checked,
                        _unchecked
                      );

        }
        /// <summary>
        /// Applies the mouse scripts and then stores the changed script. OnLuaChanged is not hooked
        /// on this path; the Set…ChangedEvent methods further down do that hooking.
        /// </summary>
        void setCommonEvents(ControlChanged _control,
            string _luaMouseMove,
            string _luaMouseDown,
            string _luaMouseUp,
            string _luaMouseEnter,
            string _luaMouseLeave,
            string _luaChanged
            )
        {
            // With a control and five strings, only the Control overload matches, so this call
            // does not recurse into itself.
            setCommonEvents(_control,//set common events
                      _luaMouseMove,
                      _luaMouseDown,
                      _luaMouseUp,
                      _luaMouseEnter,
                      _luaMouseLeave
                      );
            if (_luaChanged != null)
                if (_luaChanged.Length > 0)
                {
                    _control.LuaChangedEvent = _luaChanged;
                }
        }
        /// <summary>
        /// Passes through the ControlChanged overload first and then adds the checked and unchecked
        /// scripts.
        /// </summary>
        void setCommonEvents(Checkbox _control,
            string _luaMouseMove,
            string _luaMouseDown,
            string _luaMouseUp,
            string _luaMouseEnter,
            string _luaMouseLeave,
            string _luaChanged,
            string _checked,
        string _unchecked
            )
        {
            setCommonEvents(_control,//set common events
                      _luaMouseMove,
                      _luaMouseDown,
                      _luaMouseUp,
                      _luaMouseEnter,
                      _luaMouseLeave,
                      _luaChanged
                      );
            if (_checked != null)
                if (_checked.Length > 0)
                {
                    _control.LuaCheckedEvent = _checked;
                    // Removing the handler before adding it keeps exactly one OnChecked
                    // subscription however often this is called.
                    _control.CheckedEvent -= OnChecked;
                    _control.CheckedEvent += OnChecked;
                }
            if (_unchecked != null)
                if (_unchecked.Length > 0)
                {
                    _control.LuaUncheckedEvent = _unchecked;
                    _control.UncheckedEvent -= new EventHandler(this.OnUnchecked);
                    _control.UncheckedEvent += new EventHandler(this.OnUnchecked);
                }
        }
        /// <summary>
        /// Mouse up, move and down each get their script and a handler. Mouse enter and leave only
        /// have their script stored, with no handler hooked here.
        /// </summary>
        void setCommonEvents(Control _control,
            string _luaMouseMove,
            string _luaMouseDown,
            string _luaMouseUp,
            string _luaMouseEnter,
            string _luaMouseLeave
            )
        {

            if (_luaMouseUp != null)
            {
                if (_luaMouseUp.Length > 0)
                {
                    _control.LuaMouseUp = _luaMouseUp;
                    // Delegates compare equal by target and method, so this fresh delegate removes
                    // the earlier one. Example: setting "f()" and then "g()" leaves one handler
                    // that runs "g()".
                    _control.MouseUp -= new EventHandler(this.OnMouseUp);
                    _control.MouseUp += new EventHandler(this.OnMouseUp);
                }
            }
            if (_luaMouseMove != null)
            {
                if (_luaMouseMove.Length > 0)
                {
                    _control.LuaMouseMove = _luaMouseMove;
                    _control.MouseMove -= new EventHandler(this.OnMouseMoveLua);
                    _control.MouseMove += new EventHandler(this.OnMouseMoveLua);
                }
            }

            if (_luaMouseDown != null)
            {
                if (_luaMouseDown.Length > 0)
                {
                    _control.LuaMouseDown = _luaMouseDown;
                    _control.MouseDown -= new EventHandler(this.OnMouseDown);
                    _control.MouseDown += new EventHandler(this.OnMouseDown);
                }
            }

            if (_luaMouseEnter != null)
            {
                if (_luaMouseEnter.Length > 0)
                {
                    _control.LuaMouseEnter = _luaMouseEnter;
                }
            }

            if (_luaMouseLeave != null)
            {
                if (_luaMouseLeave.Length > 0)
                {
                    _control.LuaMouseLeave = _luaMouseLeave;
                }
            }
        }

        /// <summary>
        /// Applies colour, family, size and the bold and italic flags to a text control. The size
        /// is a float in points, and a size of 0 or less makes the Font constructor throw.
        /// </summary>
        public void setFont(TextControl _control, string _fontFamily, float _fontSize, bool _bold, bool _italic, int _fontColor)
        {
            _control.FontColor = Color.FromArgb(_fontColor);
            FontStyle F;
            if (_bold)
            {
                if (_italic) F = FontStyle.Bold | FontStyle.Italic;
                else F = FontStyle.Bold;
            }
            else
            {
                if (_italic) F = FontStyle.Italic;
                else F = FontStyle.Regular;
            }
            _control.Font = new System.Drawing.Font( _fontFamily, _fontSize, F);
        }
        /// <summary>
        /// The name comes from Names.New rather than from newName, so it is not checked against
        /// nameUsed here. The ints are cast to WinForms enums: vertical 0, 1, 2 mean Top, Center,
        /// Bottom, and horizontal 0, 1, 2 mean Left, Right, Center. Values outside those ranges are
        /// cast without any error.
        /// </summary>
        void setVisualControl(Control _control, string _name, int _x, int _y, int vAlign, int hAlign)
        {
            _control.Name = new Common.EditorClasses.Names().New(_name);
            _control.VerticalAlignment = (System.Windows.Forms.VisualStyles.VerticalAlignment)vAlign;
            _control.HorizontalAlignment = (System.Windows.Forms.HorizontalAlignment)hAlign;
            _control.Location = new Point(_x, _y);
        }


        /// <summary>
        /// The same Count guard as SetDialogLocation.
        /// </summary>
        public void SetButtonLocation(int _dialogID, int _id, int _x, int _y)
        {
            if (Dialog.Count > 0)
                this.Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).SetLocation(_x, _y);
        }
        /// <summary>
        /// Returns "x,y"; a button at 10, 20 gives "10,20".
        /// </summary>
        public string GetButtonLocation(int _dialogID, int _id)
        {
            Button a = Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id);
            return a.Location.X + "," + a.Location.Y;
        }
        /// <summary>
        /// Measures the bounding box, returned as "width,height".
        /// </summary>
        public string GetButtonSize(int _dialogID, int _id)
        {
            Button a = Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id);
            return a.boundingBox.Width + "," + a.boundingBox.Height;
        }
        public void SetButtonSize(int _dialogID, int _id, int _w, int _h)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).SetSize(_w, _h);
        }
        public void SetButtonText(int _dialogID, int _id, string _text)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).SetText(_text);
        }

        /// <summary>
        /// Shared lookup for the Invoke… methods below; each one runs the button's own handler as
        /// if the pointer had caused it.
        /// </summary>
        Button button(int _dialogID, int _id)
        {
            return this.Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id);
        }
        public void InvokeButtonMouseEnterEvent(int _dialogID, int _id)
        {
            button(_dialogID,_id).OnMouseEnter();
        }
        public void InvokeButtonMouseLeaveEvent(int _dialogID, int _id)
        {
            button(_dialogID,_id).OnMouseExit();
        }
        public void InvokeButtonMouseMoveEvent(int _dialogID, int _id)
        {
            button(_dialogID,_id).OnMouseMove();
        }
        public void InvokeButtonMouseUpEvent(int _dialogID, int _id)
        {
            button(_dialogID,_id).OnButtonUp();
        }
        public void InvokeButtonMouseDownEvent(int _dialogID, int _id)
        {
            button(_dialogID,_id).OnButtonDown();
        }
        /// <summary>
        /// Each Remove… method names the ControlType, so the dialog removes the ID only as that
        /// kind of control.
        /// </summary>
        public void RemoveButton(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.Button);
        }
        public string GetButtonText(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).GetTextCopy();
        }
        /// <summary>
        /// Frees the button's old image, loads a texture from the media folder and shows the pixel
        /// rectangle (_xTex, _yTex, _wTex, _hTex) of it. If loading throws, the old image has
        /// already been freed.
        /// </summary>
        public void SetButtonPicture(int _dialogID, int _id, int _xTex, int _yTex, int _wTex, int _hTex, string _filename)
        {
            this.Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).DisposeImage();

            // _filename is relative to the game's Media folder.
            string PathFinal = Engine.ProjectPathMediaSafe + _filename;

            ImageInformation info;
            info = new ImageInformation();
            // The -1 sizes, mip levels and filters ask D3DX for its defaults, Format.Unknown keeps
            // the file's own format, and a colour key of 0 turns colour keying off.
            Texture InnerTexture = TextureLoader.FromFile(Engine.Framework.Device, PathFinal, -1, -1, -1, 0, Format.Unknown, Pool.Managed, unchecked((Filter)(-1)), unchecked((Filter)(-1)), 0, ref info);
            this.Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).PictureTexture = InnerTexture;
            this.Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).PictureUVW = new Rectangle(_xTex, _yTex, _wTex, _hTex);
            this.Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).setImageBox(_wTex, _hTex);
        }


        /// <summary>
        /// Creates a key binding that runs _btnDown when the key is pressed and _btnUp when it is
        /// released. Inside this method the parameter turbo hides the field of the same name, and
        /// A.Turbo receives the parameter.
        /// </summary>
        public int AddActionKey(int _dialogID, string _btnDown, string _btnUp, int Key, bool turbo)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            ActionKey A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddActionKey(id, (Keys)Key, _btnDown, _btnUp);
            A.Click += new EventHandler(this.Key_OnKeyDown);
            A.ButtonUp += new EventHandler(this.Key_ButtonUp);
            A.Turbo = turbo;
            return id;
        }
        /// <summary>
        /// The controller button's down script runs through OnMouseDown, which requires the parent
        /// dialog to be visible, and its up script runs through Controller_ButtonUp, which has no
        /// such check.
        /// </summary>
        public int AddActionController(int _dialogID, string _btnDown, string _btnUp, int Key)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            ActionController A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddActionController(id, Key, _btnDown, _btnUp);
            A.Click += new EventHandler(this.OnMouseDown);
            A.ButtonUp += new EventHandler(Controller_ButtonUp);
            return id;
        }
        public void SetActionControllerButtonUpEvent(int _dialogID, int _id, string _event)
        {
            ActionController A = this.Dialog[this.DialogIndexFromID(_dialogID)].GetActionController(_id);
            // AddActionController hooked the handler that runs it.
            A.LuaMouseUp = _event;
        }
        public void SetActionControllerButtonDownEvent(int _dialogID, int _id, string _event)
        {
            ActionController A = this.Dialog[this.DialogIndexFromID(_dialogID)].GetActionController(_id);
            // AddActionController hooked the handler that runs it (on Click).
            A.LuaMouseDown = _event;
        }
        /// <summary>
        /// Without Turbo the down script runs once until Key_ButtonUp clears Pressed. Example:
        /// three Click events while the key is held run it once, or three times with Turbo set. No
        /// visibility check is made here.
        /// </summary>
        void Key_OnKeyDown(object sender, EventArgs e)
        {
            ActionKey AK = (ActionKey)sender;
            if (AK.Turbo || AK.Pressed == false)
            {
                AK.Pressed = true;
                Engine.Scripting.DoString(((Control)sender).LuaMouseDown);
            }
        }
        /// <summary>
        /// The up script runs before Pressed is cleared, and it runs even when the down script did
        /// not.
        /// </summary>
        void Key_ButtonUp(object sender, EventArgs e)
        {
            ActionKey AK = (ActionKey)sender;
            Engine.Scripting.DoString(AK.LuaMouseUp);
            AK.Pressed = false;
        }
        void Controller_ButtonUp(object sender, EventArgs e)
        {
            Control controller = (Control)sender;
            Engine.Scripting.DoString(controller.LuaMouseUp);
        }
        /// <summary>
        /// Adds a label through AddStatic and returns its ID; labels are reached afterwards through
        /// GetStaticText.
        /// </summary>
        public int AddLabel(
            string _name,
            int _dialogID,
            string _text,
            int _x,
            int _y,
            int _width,
            int _height,
             int vAlign,
            int hAlign,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            Label A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddStatic(id, _text, _x, _y, _width, _height);
            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }

        public void SetLabelFontColor(int _dialogID, int _id, int fontColor)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).FontColor = Color.FromArgb(fontColor);
        }

        public void SetLabelText(int _dialogID, int _id, string _text)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).SetText(_text);
        }

        public string GetLabelText(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).GetTextCopy();
        }

        /// <summary>
        /// A missing label is ignored, but an unknown dialog ID still throws.
        /// </summary>
        public void SetLabelLocation(int _dialogID, int _id, int _x, int _y)
        {
            Label S = Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id);
            if (S != null)
                S.SetLocation(_x, _y);
        }
        /// <summary>
        /// Returns "x,y", in the same form as the other location getters.
        /// </summary>
        public string GetLabelLocation(int _dialogID, int _id)
        {
            Label a = Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id);
            return a.Location.X + "," + a.Location.Y;
        }

        /// <summary>
        /// Returns "width,height" from the bounding box.
        /// </summary>
        public string GetLabelSize(int _dialogID, int _id)
        {
            Label a = Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id);
            return a.boundingBox.Size.Width + "," + a.boundingBox.Size.Height; ;
        }
        public void SetLabelSize(int _dialogID, int _id, int _width, int _height)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).SetSize(_width, _height);
        }
        public string GetLabelAlign(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).GetAlign();
        }
        public string GetLabelTag(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).Tag;
        }
        public void SetLabelTag(int _dialogID, int _id, string _value)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).Tag = _value;
        }
        /// <summary>
        /// Accepts "left", "right" and "center" in any letter case; any other string leaves the
        /// alignment as it was, unlike DialogHAlign, where an unknown string puts x at 0.
        /// </summary>
        public void SetLabelAlign(int _dialogID, int _id, string _align)
        {
            switch (_align.ToLowerInvariant())
            {
                case "left":
                    Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).AlignText(GameWindow.Align.Left);
                    break;
                case "right":
                    Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).AlignText(GameWindow.Align.Right);
                    break;
                case "center":
                    Dialog[this.DialogIndexFromID(_dialogID)].GetStaticText(_id).AlignText(GameWindow.Align.Center);
                    break;
            }
        }


        public void RemoveLabel(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.Label);
        }






        /// <summary>
        /// Adds a checkbox with its starting checked state and returns its ID.
        /// </summary>
        public int AddCheckBox(
            string _name,
           int _dialogID,
           string _text,
           int _x,
           int _y,
           int _width,
           int _height,
           bool _isChecked,
            int vAlign,
            int hAlign,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            Checkbox A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddCheckBox(id, _text, _x, _y, _width, _height, _isChecked);
            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }

        public bool GetCheckBoxChecked(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).IsChecked;
        }

        /// <summary>
        /// These control-level calls work on a control of any type found by ID.
        /// </summary>
        public void SetControlLocation(int _dialogID, int _objectID, int _x, int _y)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_objectID).SetLocation(_x, _y);
        }
        public string GetControlLocation(int _dialogID, int _objectID)
        {
            Control a = Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_objectID);
            return a.Location.X + "," + a.Location.Y;
        }
        public void SetControlSize(int _dialogID, int _controlID, int _width, int _height)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_controlID).SetSize(_width,_height);
        }
        public string GetControlSize(int _dialogID, int _controlID)
        {
            Control a = Dialog[this.DialogIndexFromID(_dialogID)].GetControl(_controlID);
            return a.boundingBox.Width + "," + a.boundingBox.Height;
        }
        public void RemoveCheckBox(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.CheckBox);
        }

        public void SetCheckBoxCheck(int _dialogID, int _id, bool _isChecked)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).IsChecked = _isChecked;
        }








        /// <summary>
        /// Adds a combo box with no text of its own and returns its ID; its entries are added later
        /// through AddComboBoxItem.
        /// </summary>
        public int AddComboBox(
            string _name,
            int _dialogID,
        int _x,
        int _y,
        int _width,
        int _height,
             int vAlign,
            int hAlign,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            ComboBox A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddComboBox(id, _x, _y, _width, _height);
            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }


        /// <summary>
        /// Returns the selected item's data, not its text. The cast throws InvalidCastException
        /// when that data is not a string.
        /// </summary>
        public string GetComboBoxSelectedItem(int _dialogID, int _id)
        {
            return (string)Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).GetSelectedData();
        }

        /// <summary>
        /// An item whose text parses as an int selects by index, and any other item selects by
        /// data. Example: 2 or "2" selects index 2 even if some item's data is "2", while "sword"
        /// selects the item whose data is "sword". A null item throws at ToString.
        /// </summary>
        public void SetComboBoxSelectedItem(int _dialogID, int _id, object _item)
        {
            int number = -1;
            if (int.TryParse(_item.ToString(), out number))
                Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).SetSelected(number);
            else
                Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).SetSelectedByData(_item as string);

        }

        public void ClearComboBox(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).Clear();
        }
        public bool ComboBoxContains(int _dialogID, int _id, string _text)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).ContainsItem(_text);
        }
        /// <summary>
        /// _data is what GetComboBoxSelectedItem later returns for this entry.
        /// </summary>
        public void AddComboBoxItem(int _dialogID, int _id, string _text, string _data)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).AddItem(_text, _data);
        }

        public int ComboBoxItemCount(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).ItemCount;
        }
        public void RemoveComboBox(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.ComboBox);
        }

        /// <summary>
        /// Adds an edit box and returns its ID; it is removed as ControlType.EditBox.
        /// </summary>
        public int AddTextBox(
            string _name,
            int _dialogID,
            string _text,
        int _x,
        int _y,
        int _width,
        int _height,
             int vAlign,
            int hAlign,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            Textbox A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddEditBox(id, _text, _x, _y, _width, _height);
            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }
        public string GetTextBoxText(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).Text;
        }
        public string GetTextBoxTag(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).Tag;
        }
        public void SetTextBoxTag(int _dialogID, int _id, string _value)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).Tag = _value;
        }
        public void SetTextboxMaxLength(int _dialogID, int _id, int _length)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).MaxLength = _length;

        }
        public void SetTextBoxText(int _dialogID, int _id, string _text)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).Text = _text;
        }
        /// <summary>
        /// Runs through OnTextBoxChanged, which casts the sender to Textbox, rather than through
        /// OnLuaChanged. Removing before adding keeps a single subscription.
        /// </summary>
        public void SetTextBoxChangedEvent(int _dialogID, int _id, string _luaChangeEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).LuaChangedEvent = _luaChangeEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).Changed -= new EventHandler(this.OnTextBoxChanged);
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).Changed += new EventHandler(this.OnTextBoxChanged);
        }
        /// <summary>
        /// The same replace-and-hook pattern, for key presses inside the text box.
        /// </summary>
        public void SetTextBoxKeyPressedEvent(int _dialogID, int _id, string _luaKeyPressedEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).LuaKeyPressedEvent = _luaKeyPressedEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).KeyPressed -= new EventHandler(this.OnKeyPressed);
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).KeyPressed += new EventHandler(this.OnKeyPressed);
        }
        public void SetTextBoxControllerPressedEvent(int _dialogID, int _id, string _luaControllerPressedEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).LuaControllerPressed = _luaControllerPressedEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).ControllerPressed -= new EventHandler(this.OnControllerPressed);
            Dialog[this.DialogIndexFromID(_dialogID)].GetTextBox(_id).ControllerPressed += new EventHandler(this.OnControllerPressed);
        }
        public void RemoveTextBox(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.EditBox);
        }

        /// <summary>
        /// The group ID is cast to uint, so -1 becomes 4294967295.
        /// </summary>
        public int AddRadioButton(
            string _name,
            int _dialogID,
        int _groupId,
        string _text,
        int _x,
        int _y,
        int _width,
        int _height,
            bool _isChecked,
             int vAlign,
            int hAlign,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            RadioButton A = this.Dialog[this.DialogIndexFromID(_dialogID)].AddRadioButton(id, (uint)_groupId, _text, _x, _y, _width, _height, _isChecked);
            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }

        public bool GetRadioButtonChecked(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetRadioButton(_id).IsChecked;
        }

        /// <summary>
        /// Changes run through OnLuaChanged, which casts the sender to ControlChanged.
        /// </summary>
        public void SetRadioButtonChangedEvent(int _dialogID, int _id, string _luaChangeEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetRadioButton(_id).LuaChangedEvent = _luaChangeEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetRadioButton(_id).Changed -= new EventHandler(this.OnLuaChanged);
            Dialog[this.DialogIndexFromID(_dialogID)].GetRadioButton(_id).Changed += new EventHandler(this.OnLuaChanged);
        }

        public void SetRadioButtonChecked(int _dialogID, int _id, bool _isChecked)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetRadioButton(_id).IsChecked = _isChecked;
        }
        public void RemoveRadioButton(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.RadioButton);
        }


        /// <summary>
        /// Adds a slider without any font settings; ButtonSize is set first, then the range, then
        /// the orientation.
        /// </summary>
        public int AddSlider(
            string _name,
            int _dialogID,
        int _x,
        int _y,
        int _width,
        int _height,
             int vAlign,
            int hAlign,
        int min,
        int max,
        bool vertical,
        int buttonSize)
        {
            int id = Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            Slider A = Dialog[this.DialogIndexFromID(_dialogID)].AddSlider(id, _x, _y, _width, _height);
            A.ButtonSize = buttonSize;
            A.SetRange(min, max);
            A.Vertical = vertical;
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }

        /// <summary>
        /// Returns "min,max", for example "0,100".
        /// </summary>
        public string GetSliderRange(int _dialogID, int _id)
        {
            Slider s = Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id);
            return s.MinValue + "," + s.MaxValue;
        }

        public void SetSliderRange(int _dialogID, int _id, int _min, int _max)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id).SetRange(_min, _max);
        }
        public int GetSliderValue(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id).Value;
        }
        public void SetSliderValue(int _dialogID, int _id, int _value)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id).Value = _value;
        }
        public void RemoveSlider(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.Slider);
        }
        public void SetSliderChangedEvent(int _dialogID, int _id, string _luaChangeEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id).LuaChangedEvent = _luaChangeEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id).Changed -= new EventHandler(this.OnLuaChanged);
            Dialog[this.DialogIndexFromID(_dialogID)].GetSlider(_id).Changed += new EventHandler(this.OnLuaChanged);
        }

        public int AddListBox(
            string _name,
            int _dialogID,
        int _x,
        int _y,
        int _width,
        int _height,
             int vAlign,
            int hAlign,
            string _fontFamily,
            int _fontSize,
            bool _bold,
            bool _italic,
            int _fontColor)
        {
            int id = Dialog[this.DialogIndexFromID(_dialogID)].NextID;
            ListBox A = Dialog[this.DialogIndexFromID(_dialogID)].AddListBox(id, _x, _y, _width, _height);
            setFont(A, _fontFamily, _fontSize, _bold, _italic, _fontColor);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }

        public void AddListBoxItem(int _dialogID, int _id, string _item, string _data)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetListBox(_id).AddItem(_item, _data);
        }

        /// <summary>
        /// Returns the selected item's text rather than its data.
        /// </summary>
        public string GetListBoxSelectedItem(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetListBox(_id).GetSelectedItem().ItemText;
        }
        public int GetListBoxSelectedItemID(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetListBox(_id).GetSelectedIndex(0);
        }
        public void SetListBoxSelectedItem(int _dialogID, int _id, int _itemId)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetListBox(_id).SelectItem(_itemId);
        }

        public void RemoveListBox(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.ListBox);
        }
        public void ListBoxClear(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetListBox(_id).Clear();
        }
        /// <summary>
        /// Only stores the double-click script; no handler is hooked here.
        /// </summary>
        public void SetListBoxDoubleClickEvent(int _dialogID, int _id, string _event)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetListBox(_id).LuaDoubleClickEvent = _event;
        }

        /// <summary>
        /// Builds an animated image from a media file, with a colour key, cells of _wTex by _hTex
        /// starting at (_xTex, _yTex), a frame count, a start cell and an advance time, and places
        /// it in a picture area. _color is an ARGB tint.
        /// </summary>
        public int AddPictureArea(
            string _name,
            int _dialogID,
        int _x,
        int _y,
        int _width,
        int _height,
        int _xTex,
        int _yTex,
        int _wTex,
        int _hTex,
        string _filename,
             int vAlign,
            int hAlign,
            int _colorKey,
            int _frameCount,
            int _startCell,
            double _advTime,
            bool _animated,
            int _color

            )
        {
            int id = this.Dialog[this.DialogIndexFromID(_dialogID)].NextID;


            // _filename is appended to the media folder path in the same way as in
            // SetButtonPicture.
            string PathFinal = Engine.ProjectPathMediaSafe + _filename;

            Animated A1 = new Animated(Engine.Framework.Device, PathFinal, _colorKey, _wTex, _hTex, _xTex, _yTex, _frameCount, _startCell, _advTime, _animated,false);

            Picture A = Dialog[this.DialogIndexFromID(_dialogID)].AddPictureArea(id, _x, _y, _width, _height, new Rectangle(_xTex, _yTex, _wTex, _hTex), A1);
            A.Color = Color.FromArgb(_color);
            setVisualControl(A, _name, _x, _y, vAlign, hAlign);
            return id;
        }

        /// <summary>
        /// Unlike most accessors here, an unknown dialog ID or picture ID does nothing.
        /// </summary>
        public void SetPictureAreaLocation(int _dialogID, int _id, int _x, int _y)
        {
            int dialogIndex = this.DialogIndexFromID(_dialogID);
            if (dialogIndex != -1)
            {
                Picture p = Dialog[dialogIndex].GetPictureArea(_id);
                if (pressed != null)
                    if (p != null)
                        p.SetLocation(_x, _y);
            }
        }

        public string GetPictureAreaLocation(int _dialogID, int _id)
        {
            int dialogIndex = this.DialogIndexFromID(_dialogID);
            Picture p = Dialog[dialogIndex].GetPictureArea(_id);
            return p.Location.X + "," + p.Location.Y;
        }
        public string GetPictureAreaSize(int _dialogID, int _id)
        {
            Picture a = Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id);
            return a.boundingBox.Width + "," + a.boundingBox.Height;
        }
        public void SetPictureAreaSize(int _dialogID, int _id, int _w, int _h)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id).SetSize(_w, _h);
        }
        /// <summary>
        /// Returns the tint as an ARGB int; opaque white is -1.
        /// </summary>
        public int GetPictureColor(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id).Color.ToArgb();
        }
        public void SetPictureColor(int _dialogID, int _id, int _color)
        {
            Picture p = Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id);
            if (p != null)
                p.Color = Color.FromArgb(_color);
        }

        /// <summary>
        /// The actor is indexed directly by _actorID in GameBoard.Actors.Actor.
        /// </summary>
        public void SetPictureFromActor(int _dialogID, int _pictureID, int _actorID)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_pictureID).Texture = Engine.GameBoard.Actors.Actor[_actorID].Sprite;
        }

        /// <summary>
        /// Builds a new Animated from the same kind of arguments as AddPictureArea and sets it as
        /// the picture's Texture; the advance time is an int here.
        /// </summary>
        public void SetPictureImage(
            int _dialogID,
            int _pictureID,
            string _filename,
            int _colorKey,
            int _wTex,
            int _hTex,
            int _xTex,
            int _yTex,
            int _frameCount,
            int _startCell,
            int _advTime,
            bool _animated
            )
        {
            string PathFinal = Engine.ProjectPathMediaSafe + _filename;

            Animated InnerTexture = new Animated(Engine.Framework.Device, PathFinal, _colorKey, _wTex, _hTex, _xTex, _yTex, _frameCount, _startCell, _advTime, _animated,false);
            Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_pictureID).Texture = InnerTexture;
        }

        public void RemovePicture(int _dialogID, int _id)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].RemoveControl(_id, ControlType.Picture);
        }
        public void SetPictureRotation(int _dialogID, int _id, float _rotation)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id).Rotation = _rotation;
        }
        public float GetPictureRotation(int _dialogID, int _id)
        {
            return Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id).Rotation;
        }
        public void SetPictureAxis(int _dialogID, int _id, int _x, int _y)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id).Axis = new Point(_x, _y);
        }
        /// <summary>
        /// Returns the rotation axis as "x,y".
        /// </summary>
        public string GetPictureAxis(int _dialogID, int _id)
        {
            Picture PA = Dialog[this.DialogIndexFromID(_dialogID)].GetPictureArea(_id);
            return PA.Axis.X + "," + PA.Axis.Y;
        }
        public void SetButtonClickEvent(int _dialogID, int _id, string _luaClickEvent)
        {
            // The click script goes into LuaMouseUp, which the hooked OnMouseUp runs.
            Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).LuaMouseUp = _luaClickEvent;
            // Removing before adding keeps a single OnMouseUp subscription however many times the
            // event is set.
            Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).MouseUp -= new EventHandler(this.OnMouseUp);
            Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).MouseUp += new EventHandler(this.OnMouseUp);
        }
        public void SetButtonMouseEnterEvent(int _dialogID, int _id, string _luaMouseEnterEvent)
        {
            // The button runs its enter script itself when the pointer comes onto it.
            Dialog[this.DialogIndexFromID(_dialogID)].GetButton(_id).LuaMouseEnter = _luaMouseEnterEvent;
        }


        public void SetComboBoxChangedEvent(int _dialogID, int _id, string _luaChangeEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).LuaChangedEvent = _luaChangeEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).Changed -= new EventHandler(this.OnLuaChanged);
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).Changed += new EventHandler(this.OnLuaChanged);
        }
        /// <summary>
        /// Click and mouse-up scripts share LuaMouseUp, so whichever of SetComboBoxClickEvent and
        /// SetEvents runs last wins.
        /// </summary>
        public void SetComboBoxClickEvent(int _dialogID, int _id, string _luaClickEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).LuaMouseUp = _luaClickEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).MouseUp -= new EventHandler(this.OnMouseUp);
            Dialog[this.DialogIndexFromID(_dialogID)].GetComboBox(_id).MouseUp += new EventHandler(this.OnMouseUp);
        }
        public void SetCheckBoxClickEvent(int _dialogID, int _id, string _luaClickEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).LuaMouseUp = _luaClickEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).MouseUp -= new EventHandler(this.OnMouseUp);
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).MouseUp += new EventHandler(this.OnMouseUp);
        }

        public void SetCheckBoxChangedEvent(int _dialogID, int _id, string _luaChangedEvent)
        {
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).LuaChangedEvent = _luaChangedEvent;
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).Changed -= new EventHandler(this.OnLuaChanged);
            Dialog[this.DialogIndexFromID(_dialogID)].GetCheckbox(_id).Changed += new EventHandler(this.OnLuaChanged);
        }

        /// <summary>
        /// The only handler that checks the parent dialog's Visible flag first. It also serves
        /// ActionController clicks.
        /// </summary>
        void OnMouseDown(object sender, EventArgs e)
        {
            if (((Control)sender).Parent.Visible == true)
                Engine.Scripting.DoString(((Control)sender).LuaMouseDown);
        }
        void OnMouseUp(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Control)sender).LuaMouseUp);
        }
        void OnChecked(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Checkbox)sender).LuaCheckedEvent);
        }
        void OnUnchecked(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Checkbox)sender).LuaUncheckedEvent);
        }

        void OnMouseMoveLua(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Control)sender).LuaMouseMove);
        }

        /// <summary>
        /// Serves radio buttons, sliders, combo boxes and checkboxes through their ControlChanged
        /// LuaChangedEvent.
        /// </summary>
        void OnLuaChanged(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((ControlChanged)sender).LuaChangedEvent);
        }
        void OnTextBoxChanged(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Textbox)sender).LuaChangedEvent);
        }
        void OnKeyPressed(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Textbox)sender).LuaKeyPressedEvent);
        }
        void OnControllerPressed(object sender, EventArgs e)
        {
            Engine.Scripting.DoString(((Textbox)sender).LuaControllerPressed);
        }
        /// <summary>
        /// Repeats DialogSendToBack step for step; editing one leaves the other unchanged.
        /// </summary>
        public void SendToBackDialog(int id)
        {
            for (int i = 0; i < Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                    if (Dialog[i].ID == id)
                    {
                        for (int j = i; j > 0; j--)
                        {
                            Dialog d = Dialog[j - 1];
                            Dialog[j - 1] = Dialog[j];
                            Dialog[j] = d;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Repeats DialogBringToFront step for step.
        /// </summary>
        public void BringToFrontDialog(int id)
        {
            for (int i = 0; i < this.Dialog.Count; i++)
            {
                if (Dialog[i] != null)
                {
                    if (Dialog[i].ID == id)
                    {
                        Dialog D = Dialog[i];
                        Dialog.RemoveAt(i);
                        Dialog.Add(D);
                        break;
                    }
                }
            }
        }






        /// <summary>
        /// Returns the first dialog or control with this name, or null. Dialogs are searched in
        /// list order, and a dialog's own name is checked before its controls. Control names come
        /// from Names.New and are not checked against other dialogs, so two dialogs can each hold
        /// an "ok"; the one at the lower index is returned.
        /// </summary>
        public object GetObject(string _name)
        {
            foreach (Dialog p in Dialog)
            {
                if (p != null)
                {
                    if (p.Name == _name)
                        return p;
                    for (int i = 0; i < p.controlList.Count; i++)
                    {
                        if (p.controlList[i] != null)
                        {
                            if (((Control)p.controlList[i]).Name == _name)
                                return p.controlList[i];
                        }
                    }
                }
            }
            return null;
        }
    }
}
