using System;

namespace Common.UI
{
    /// <summary>
    /// A control worked by its hot key: the key's scripts, turbo repeat and the button-up event.
    /// </summary>
    public class HotKeyControl : TextControl
    {
        /// <summary>Set while the hot key is held, so a held key fires once (unless Turbo).</summary>
        public bool hotkeypressed;

        public HotKeyControl(Dialog parent)
            : base(parent)
        {
        }

        /// <summary>Key repeat fires the hot key again while it is held.</summary>
        public bool Turbo { get; set; }

        public string LuaHotKeyDown { get; set; }

        public string LuaHotKeyUp { get; set; }

        public event EventHandler ButtonUp;

        /// <summary>The hot key went down: its script runs with the control's arguments.</summary>
        public virtual void LuaHotKeyDownEvent()
        {
            RunLua(LuaHotKeyDown, Args.Basic(this));
        }

        /// <summary>The hot key came up: its script runs with the control's arguments.</summary>
        public virtual void LuaHotKeyUpEvent()
        {
            RunLua(LuaHotKeyUp, Args.Basic(this));
        }

        /// <summary>The control was worked by its key: it reports a button-up.</summary>
        public virtual void OnHotKeyUp()
        {
            RaiseUpEvent(this, true);
        }

        /// <summary>
        /// Raises ButtonUp for a user action, or for any action when the dialog takes non-user
        /// events.
        /// </summary>
        public void RaiseUpEvent(Control sender, bool byUser)
        {
            if (ButtonUp == null)
                return;
            if (byUser || (parentDialog != null && parentDialog.IsUsingNonUserEvents))
                ButtonUp(sender, EventArgs.Empty);
        }

        public override void Dispose()
        {
            ButtonUp = null;
            base.Dispose();
        }
    }
}
