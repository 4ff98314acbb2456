using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LEError;

namespace Common.UI
{
    /// <summary>
    /// The game window's input for the dialogs (hooked by DRALETEC.Events). The mouse goes to
    /// the top-most dialog that is enabled, visible, drawn and uses the mouse, and that shows
    /// something under the pointer: its caption, a background that is not fully transparent, or
    /// an enabled control. A dialog being dragged by its caption takes every move. The dialog
    /// gets the event in its content coordinates: (0, 0) is the top-left corner below the
    /// caption, so the caption has negative Y. Where no dialog shows anything (a see-through
    /// dialog's empty area), the event goes on to the dialogs below and then to the scene.
    /// Dialogs marked IsHandled take the mouse too: they are drawn by their owner, not skipped.
    /// Keys go to the enabled, visible dialogs from the top down until one uses the key.
    /// </summary>
    public partial class UIScripted
    {
        /// <summary>The dialogs, bottom to top; the same list as Dialog.</summary>
        public List<Dialog> Dialogs
        {
            get { return Dialog; }
        }

        /// <summary>UIScripted's rule for a name no dialog or control has yet (Names.New).</summary>
        internal string UniqueName(string name)
        {
            return newName(name);
        }

        #region Mouse

        Common.UI.Dialog MouseTarget(Point location)
        {
            List<Dialog> dialogs = Dialog;
            for (int i = dialogs.Count - 1; i > -1; i--)
                if (dialogs[i] != null && dialogs[i].IsDragging)
                    return dialogs[i];

            // A focused control may reach out of its dialog (an open combo box list).
            Control focus = Common.UI.Dialog.controlFocus;
            Common.UI.Dialog owner = focus != null ? focus.Parent : null;
            if (owner != null && TakesMouse(owner) && dialogs.Contains(owner) && !owner.ContainsPoint(location)
                && focus.ContainsPoint(ToDialog(owner, new MouseEventArgs(MouseButtons.None, 0, location.X, location.Y, 0)).Location))
                return owner;

            for (int i = dialogs.Count - 1; i > -1; i--)
            {
                Common.UI.Dialog d = dialogs[i];
                if (d != null && TakesMouse(d) && d.ContainsPoint(location) && Shows(d, location))
                    return d;
            }
            return null;
        }

        static bool TakesMouse(Common.UI.Dialog d)
        {
            return d.Enabled && d.Visible && d.CanRender && d.IsUsingMouse;
        }

        /// <summary>True when the dialog shows something at the point: caption, background or an enabled control.</summary>
        static bool Shows(Common.UI.Dialog d, Point location)
        {
            Point local = ToDialog(d, new MouseEventArgs(MouseButtons.None, 0, location.X, location.Y, 0)).Location;
            if (d.CaptionHeight > 0 && local.Y < 0)
                return true;
            if (d.TopLeftColor.A > 0 || d.TopRightColor.A > 0 || d.BottomLeftColor.A > 0 || d.BottomRightColor.A > 0)
                return true;
            Control control = d.GetControlAtPoint(local);
            return control != null && control.Enabled;
        }

        static MouseEventArgs ToDialog(Common.UI.Dialog d, MouseEventArgs e)
        {
            int y = e.Y - d.Bounds.Y;
            if (d.CaptionHeight > 0)
                y -= d.CaptionHeight;
            return new MouseEventArgs(e.Button, e.Clicks, e.X - d.Bounds.X, y, e.Delta);
        }

        /// <summary>The pointer left the hovered control's dialog: that control gets its leave.</summary>
        static void LeaveHover(Common.UI.Dialog target, MouseEventArgs e)
        {
            Control over = Common.UI.Dialog.controlMouseOver;
            if (over == null || over.Parent == target)
                return;
            Common.UI.Dialog.controlMouseOver = null;
            Common.UI.Dialog.controlMouseDown = null;
            over.OnMouseLeave(e);
        }

        /// <summary>Reports a failure in a dialog's input to the log and carries on.</summary>
        static void Report(string what, Exception ex)
        {
            Error.EthierError("Error in the user interface's " + what + " input. (State: " + Engine.CurrentState + ")", ex, false, "UI Input Error", false);
        }

        /// <summary>True when a dialog took the press, which then does not reach the scene.</summary>
        public bool MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                Common.UI.Dialog d = MouseTarget(e.Location);
                LeaveHover(d, e);
                if (d == null)
                    return false;
                d.OnMouseDown(ToDialog(d, e));
                return true;
            }
            catch (Exception ex)
            {
                Report("mouse", ex);
                return false;
            }
        }

        /// <summary>True when a dialog took the move (see the class summary), which then does not reach the scene.</summary>
        public bool MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Common.UI.Dialog d = MouseTarget(e.Location);
                LeaveHover(d, e);
                if (d == null)
                    return false;
                d.OnMouseMove(ToDialog(d, e));
                return true;
            }
            catch (Exception ex)
            {
                Report("mouse", ex);
                return false;
            }
        }

        /// <summary>A release ends any press, wherever it happens.</summary>
        public void MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                Common.UI.Dialog d = MouseTarget(e.Location);
                LeaveHover(d, e);
                if (d != null)
                    d.OnMouseUp(ToDialog(d, e));
            }
            catch (Exception ex)
            {
                Report("mouse", ex);
            }
            finally
            {
                Button.isPressed = null;
            }
        }

        public void MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                Common.UI.Dialog d = MouseTarget(e.Location);
                LeaveHover(d, e);
                if (d != null)
                    d.OnMouseWheel(ToDialog(d, e));
            }
            catch (Exception ex)
            {
                Report("mouse", ex);
            }
        }

        #endregion

        #region Keys and focus

        /// <summary>The dialogs from the top down that may take a key, as they are now.</summary>
        IEnumerable<Common.UI.Dialog> KeyTargets()
        {
            Common.UI.Dialog[] dialogs = Dialog.ToArray();
            for (int i = dialogs.Length - 1; i > -1; i--)
            {
                Common.UI.Dialog d = dialogs[i];
                // A handler may have removed a dialog on the way.
                if (d != null && d.Enabled && d.Visible && Dialog.Contains(d))
                    yield return d;
            }
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            toKeyTargets(d => d.OnKeyDown(e));
        }

        public void KeyUp(object sender, KeyEventArgs e)
        {
            toKeyTargets(d => d.OnKeyUp(e));
        }

        public void KeyPress(object sender, KeyPressEventArgs e)
        {
            toKeyTargets(d => d.OnKeyPress(e));
        }

        /// <summary>Hands a key to the dialogs from the top until one uses it.</summary>
        void toKeyTargets(Func<Common.UI.Dialog, bool> handle)
        {
            try
            {
                foreach (Common.UI.Dialog d in KeyTargets())
                    if (handle(d))
                        break;
            }
            catch (Exception ex)
            {
                Report("keyboard", ex);
            }
        }

        /// <summary>The game window got focus: the focused control's dialog gives it back its focus.</summary>
        public void GotFocus(object sender, EventArgs e)
        {
            foreach (Common.UI.Dialog d in Dialog.ToArray())
                if (d != null)
                    d.GotFocus();
        }

        public void LostFocus(object sender, EventArgs e)
        {
            foreach (Common.UI.Dialog d in Dialog.ToArray())
                if (d != null)
                    d.LostFocus();
        }

        #endregion
    }
}
