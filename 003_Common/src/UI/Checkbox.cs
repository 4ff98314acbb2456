using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    /// <summary>
    /// A box that a click checks and unchecks, with its text to the right. A change made by the
    /// user raises Changed and then CheckedEvent or UncheckedEvent.
    /// </summary>
    public class Checkbox : Button
    {
        public const int BoxElement = 0;
        public const int CheckElement = 1;

        protected bool isBoxChecked;

        public Checkbox(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.CheckBox;
            HorizontalAlignment = System.Windows.Forms.HorizontalAlignment.Left;
        }

        public string LuaCheckedEvent { get; set; }

        public string LuaUncheckedEvent { get; set; }

        public event EventHandler CheckedEvent;
        public event EventHandler UncheckedEvent;

        /// <summary>Setting it raises no events; on a radio button, checking clears its group.</summary>
        public bool IsChecked
        {
            get { return isBoxChecked; }
            set
            {
                RadioButton radio = this as RadioButton;
                if (radio != null)
                    radio.SetChecked(value, true);
                else
                    SetCheckedInternal(value, false);
            }
        }

        /// <summary>Stores the state; a change made by the user runs the change and check scripts once.</summary>
        protected void SetCheckedInternal(bool isChecked, bool fromInput)
        {
            if (isBoxChecked == isChecked)
                return;
            isBoxChecked = isChecked;
            if (!fromInput)
                return;

            OnLuaChanged();
            if (isChecked)
                RaiseOrRun(CheckedEvent, EventArgs.Empty, LuaCheckedEvent, Args.Basic(this));
            else
                RaiseOrRun(UncheckedEvent, EventArgs.Empty, LuaUncheckedEvent, Args.Basic(this));
        }

        protected override void OnClicked()
        {
            SetCheckedInternal(!isBoxChecked, true);
            base.OnClicked();
        }

        /// <summary>The box at the left as a square of the control's height, the check inside it, the text after.</summary>
        public override void Render(Device device, float elapsedTime)
        {
            ControlState state = CurrentState;
            Element box = BlendedElement(BoxElement, state, elapsedTime);
            if (box == null)
                return;

            int side = Math.Min(boundingBox.Height, boundingBox.Width);
            Rectangle square = new Rectangle(boundingBox.X, boundingBox.Y + (boundingBox.Height - side) / 2, side, side);
            parentDialog.DrawSprite(box, square);

            Element check = this[CheckElement];
            if (check != null)
            {
                check.TextureColor.Blend(isBoxChecked ? state : ControlState.Hidden, elapsedTime);
                Rectangle mark = square;
                mark.Inflate(-Math.Max(1, side / 4), -Math.Max(1, side / 4));
                parentDialog.DrawSprite(check, mark);
            }

            box.textFormat = AlignmentFormat;
            Rectangle text = new Rectangle(square.Right + 4, boundingBox.Y, Math.Max(0, boundingBox.Right - square.Right - 4), boundingBox.Height);
            DrawLine(textData, box, text, state);
        }

        public override void Dispose()
        {
            CheckedEvent = null;
            UncheckedEvent = null;
            base.Dispose();
        }
    }
}
