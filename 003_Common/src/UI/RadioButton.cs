/*
 * Makes a checkbox a member of a numbered button group inside its dialog. Mouse release, key
 * release and the Lua hot-key path all check the button through the three-argument
 * SetCheckedInternal. That method first has the dialog clear the other buttons in ButtonGroup and
 * then applies the checkbox's own check logic. Button.isPressed records which control received the
 * press, so a release only counts when it comes back to the same button.
 */
using Common.Setting;
using System.Windows.Forms;

namespace Common.UI
{
    public class RadioButton : Checkbox
    {

        public RadioButton(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.RadioButton;
            parentDialog = parent;

        }

        public void SetChecked(bool ischecked, bool clear)
        {
            // Called from code, not from input, so fromInput is false.
            SetCheckedInternal(ischecked, clear, false);
        }

        protected virtual void SetCheckedInternal(bool ischecked, bool clearGroup, bool fromInput)
        {
            // Unchecking never touches the group. Only checking with clearGroup set asks the
            // dialog to clear the group, and the button passes itself along.
            if (ischecked && clearGroup)
                parentDialog.ClearRadioButtonGroup(ButtonGroup, this);

            SetCheckedInternal(ischecked, fromInput);
        }


        public override void OnHotKeyUp()
        {
            // Two arguments select the inherited checkbox overload, so this path does not clear
            // the group here.
            SetCheckedInternal(true, true);
        }


        public override void LuaHotKeyUpEvent()
        {
            Button.isPressed = null;
            Parent.Framework.Window.Capture = false;

            // Checks this button and clears the rest of its group; the change script runs once
            // for this button, and only if it was not checked yet.
            SetCheckedInternal(true, true, true);

            // Content lua call back
            if (this.LuaHotKeyUp != null)
            {
                Engine.Scripting.DoString(Args.Basic(this) + LuaHotKeyUp);
            }
        }

        public override bool OnKeyUp(KeyEventArgs e)
        {
            // The check completes only when this button received the press and the released key is
            // its configured key.
            if (Button.isPressed == this && e.KeyCode == this.EventKeyboardKey)
            {
                Button.isPressed = null;
                SetCheckedInternal(true, true, true);
                return true;
            }

            return false;
        }

        public override bool OnMouseDown(MouseEventArgs e)
        {
            // An EventMouseButton of None accepts any mouse button.
            if (EventMouseButton == MouseButtons.None || e.Button == EventMouseButton)
            {
                Button.isPressed = this;
                Parent.Framework.Window.Capture = true;

                // Focus is requested only while the dialog is in keyboard mode and the button does
                // not already have focus.
                if (!hasFocus && parentDialog.IsUsingKeyboard)
                    Dialog.RequestFocus(this);
            }

            // The result comes from the Lua mouse-down callback, so a press recorded above can
            // still report false.
            if (!LuaMouseDownEvent(e)) return false;

            return true;
        }

        public override bool OnMouseUp(MouseEventArgs e)
        {
            bool handled = false;

            // A release counts only for the pressed button and a matching mouse button. Any other
            // release leaves the press recorded.
            if (Button.isPressed == this)
            {
                if (EventMouseButton == MouseButtons.None || e.Button == EventMouseButton)
                {
                    Button.isPressed = null;
                    Parent.Framework.Window.Capture = false;

                    SetCheckedInternal(true, true, true);
                    handled = true;
                }

            }


            // Content lua call back
            if (!LuaMouseUpEvent(e)) return handled;

            return true;
        }

        #region Class Properties
        /// <summary>
        /// Group number handed to the dialog when clearing, so checking one button unchecks the
        /// others that share it.
        /// </summary>
        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        public uint ButtonGroup { get; set; }


        #endregion

    }
}
