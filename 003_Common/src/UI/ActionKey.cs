using System;

namespace Common.UI
{
    /// <summary>
    /// An invisible key binding on a dialog: its hot key going down raises Click, coming up
    /// raises ButtonUp (UIScripted runs the down and up scripts from those). It has no style
    /// elements, so it draws nothing; it stays visible and enabled, which the dialog requires
    /// before it looks at hot keys, but never takes focus or navigation.
    /// </summary>
    public class ActionKey : Button
    {
        public ActionKey(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.ActionKey;
            NavigationStop = true;
        }

        /// <summary>Set while the key's down script has run and the key is not yet up.</summary>
        public bool Pressed { get; set; }

        public override bool CanHaveFocus
        {
            get { return false; }
        }

        public override void LuaHotKeyDownEvent()
        {
            OnClicked();
        }

        public override void LuaHotKeyUpEvent()
        {
            RaiseUpEvent(this, true);
        }
    }

    /// <summary>
    /// A game-pad button binding on a dialog: HotKey holds the controller button number.
    /// Dialog.MessageProc calls OnHotKeyUp (raises Click) and OnButtonDown (raises ButtonDown)
    /// while the button is down, and OnButtonUp (raises ButtonUp) once it is released. Like
    /// ActionKey it draws nothing and takes no focus.
    /// </summary>
    public class ActionController : Button
    {
        public ActionController(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.ActionController;
            NavigationStop = true;
        }

        /// <summary>Set by OnButtonDown; the dialog looks for its release while it is set.</summary>
        public bool Hit { get; set; }

        public override bool CanHaveFocus
        {
            get { return false; }
        }

        public override void OnHotKeyUp()
        {
            OnClicked();
        }

        public override void OnButtonDown()
        {
            Hit = true;
            RaiseDown(EventArgs.Empty);
        }

        public override void OnButtonUp()
        {
            RaiseUpEvent(this, true);
        }
    }
}
