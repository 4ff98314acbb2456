using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    /// <summary>
    /// A whole-number value between MinValue and MaxValue, shown as a thumb on a track. The user
    /// drags the thumb, clicks the track, turns the wheel or uses the arrow keys; each change by
    /// the user raises Changed. A vertical slider has its minimum at the bottom.
    /// </summary>
    public class Slider : ControlChanged
    {
        public const int TrackElement = 0;
        public const int ButtonElement = 1;

        int minValue;
        int maxValue = 100;
        int value;
        bool dragging;
        int dragOffset;

        public Slider(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.Slider;
        }

        /// <summary>The thumb's length along the track; 0 or less makes it as long as the track is thick.</summary>
        public int ButtonSize { get; set; }

        public bool Vertical { get; set; }

        public int MinValue
        {
            get { return minValue; }
        }

        public int MaxValue
        {
            get { return maxValue; }
        }

        /// <summary>Setting it keeps it in range and raises no events.</summary>
        public int Value
        {
            get { return value; }
            set { this.value = Clamp(value); }
        }

        /// <summary>The range (swapped if given backwards); the value is kept inside it.</summary>
        public void SetRange(int min, int max)
        {
            minValue = Math.Min(min, max);
            maxValue = Math.Max(min, max);
            value = Clamp(value);
        }

        int Clamp(int v)
        {
            return Math.Max(minValue, Math.Min(maxValue, v));
        }

        void SetValueFromInput(int v)
        {
            v = Clamp(v);
            if (v == value)
                return;
            value = v;
            OnLuaChanged();
        }

        protected override bool IsPressed
        {
            get { return dragging; }
        }

        #region Layout

        int Thumb
        {
            get
            {
                int thickness = Vertical ? boundingBox.Width : boundingBox.Height;
                int length = Vertical ? boundingBox.Height : boundingBox.Width;
                return Math.Max(1, Math.Min(length, ButtonSize > 0 ? ButtonSize : thickness));
            }
        }

        int Travel
        {
            get { return Math.Max(0, (Vertical ? boundingBox.Height : boundingBox.Width) - Thumb); }
        }

        Rectangle ThumbRectangle
        {
            get
            {
                int offset = maxValue == minValue ? 0 : (int)((long)(value - minValue) * Travel / (maxValue - minValue));
                if (Vertical)
                    return new Rectangle(boundingBox.X, boundingBox.Bottom - Thumb - offset, boundingBox.Width, Thumb);
                return new Rectangle(boundingBox.X + offset, boundingBox.Y, Thumb, boundingBox.Height);
            }
        }

        /// <summary>The value whose thumb starts at the given distance along the track.</summary>
        int ValueAt(int offset)
        {
            if (Travel == 0)
                return minValue;
            return minValue + (int)Math.Round((double)offset * (maxValue - minValue) / Travel);
        }

        /// <summary>Distance along the track of a point's thumb start, in dialog coordinates.</summary>
        int OffsetOf(Point pt, int grab)
        {
            if (Vertical)
                return boundingBox.Bottom - pt.Y - (Thumb - grab);
            return pt.X - boundingBox.X - grab;
        }

        #endregion

        #region Input

        public override bool OnMouseDown(MouseEventArgs e)
        {
            bool handled = false;
            if (Enabled && boundingBox.Contains(e.Location))
            {
                Rectangle thumb = ThumbRectangle;
                dragOffset = thumb.Contains(e.Location) ? (Vertical ? e.Y - thumb.Y : e.X - thumb.X) : Thumb / 2;
                if (!thumb.Contains(e.Location))
                    SetValueFromInput(ValueAt(OffsetOf(e.Location, dragOffset)));
                dragging = true;
                if (!hasFocus && parentDialog != null && parentDialog.IsUsingKeyboard)
                    Dialog.RequestFocus(this);
                handled = true;
            }
            return LuaMouseDownEvent(e) || handled;
        }

        /// <summary>While a button is held after a press, the thumb follows; the coordinates are the control's.</summary>
        public override bool OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                if (e.Button != MouseButtons.None)
                    SetValueFromInput(ValueAt(OffsetOf(new Point(e.X + boundingBox.X, e.Y + boundingBox.Y), dragOffset)));
                else
                    dragging = false;
            }
            return LuaMouseMoveEvent(e) || dragging;
        }

        public override bool OnMouseUp(MouseEventArgs e)
        {
            bool handled = dragging;
            dragging = false;
            return LuaMouseUpEvent(e) || handled;
        }

        public override bool OnMouseWheel(MouseEventArgs e)
        {
            if (!Enabled)
                return false;
            SetValueFromInput(value + e.Delta / Dialog.WheelDelta);
            return true;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (!Enabled || !hasFocus)
                return false;
            int page = Math.Max(1, (maxValue - minValue) / 10);
            switch (e.KeyCode)
            {
                case Keys.Left:
                case Keys.Down:
                    SetValueFromInput(value - 1);
                    break;
                case Keys.Right:
                case Keys.Up:
                    SetValueFromInput(value + 1);
                    break;
                case Keys.PageDown:
                    SetValueFromInput(value - page);
                    break;
                case Keys.PageUp:
                    SetValueFromInput(value + page);
                    break;
                case Keys.Home:
                    SetValueFromInput(minValue);
                    break;
                case Keys.End:
                    SetValueFromInput(maxValue);
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override void OnFocusOut()
        {
            base.OnFocusOut();
            dragging = false;
        }

        #endregion

        /// <summary>The track over the whole box, then the thumb.</summary>
        public override void Render(Device device, float elapsedTime)
        {
            if (parentDialog == null || (!Visible && !App.ISEDITOR))
                return;
            ControlState state = CurrentState;
            Element track = this[TrackElement];
            if (track != null)
            {
                track.TextureColor.Blend(state, elapsedTime);
                parentDialog.DrawSprite(track, boundingBox);
            }
            Element button = this[ButtonElement];
            if (button != null)
            {
                button.TextureColor.Blend(state, elapsedTime);
                parentDialog.DrawSprite(button, ThumbRectangle);
            }
        }
    }
}
