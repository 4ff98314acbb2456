using System;

namespace Common.UI
{
    /// <summary>
    /// A control whose value the user changes; a change raises Changed. Changes made from a
    /// script (the setters) raise nothing, so a change script cannot call itself back.
    /// </summary>
    public class ControlChanged : HotKeyControl
    {
        public ControlChanged(Dialog parent)
            : base(parent)
        {
        }

        public string LuaChangedEvent { get; set; }

        public event EventHandler Changed;

        /// <summary>The value changed: raises Changed, or runs LuaChangedEvent when nobody listens.</summary>
        protected void OnLuaChanged()
        {
            RaiseOrRun(Changed, EventArgs.Empty, LuaChangedEvent, Args.Basic(this));
        }

        public override void Dispose()
        {
            Changed = null;
            base.Dispose();
        }
    }
}
