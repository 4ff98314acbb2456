/*
 * Keeps a list of items together with a selected index, a highlighted index, the top row of the
 * drop list and an open flag. Mouse, wheel and key input goes through SelectFromInput, which
 * clamps the index and raises Changed only when the selection really moves; AddItem, SetSelected
 * and SetSelectedByData change the selection silently. The layout properties derive the button
 * square and the list rectangle from boundingBox, and ItemAt maps a point to an item through
 * firstShown. Render draws the box, the button and the selected text, then, while the list is
 * open, up to VisibleItems rows starting at firstShown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    /// <summary>
    /// A box showing the selected item, with a list that drops down below it. The user picks
    /// with the mouse, the wheel or the arrow keys; a new pick raises Changed.
    /// </summary>
    public class ComboBox : ControlChanged
    {
        /// <summary>
        /// Indices for this[...] in Render: the dropdown falls back to the main element when its
        /// slot is empty, and rows get no highlight when the selection element is missing.
        /// </summary>
        public const int MainElement = 0;
        public const int ButtonElement = 1;
        public const int DropdownElement = 2;
        public const int SelectionElement = 3;

        /// <summary>At most this many items show in the open list; the rest scroll.</summary>
        public const int VisibleItems = 6;

        readonly List<ComboBoxItem> items = new List<ComboBoxItem>();
        /// <summary>
        /// -1 means nothing is selected; AddItem sets it to 0 for the first item and Clear puts it
        /// back to -1.
        /// </summary>
        int selected = -1;
        /// <summary>
        /// The row lit in the open list; -1 means none, and Render then highlights the selected row
        /// instead.
        /// </summary>
        int highlighted = -1;
        /// <summary>
        /// Index of the item in the top row of the open list.
        /// </summary>
        int firstShown;
        bool opened;

        public ComboBox(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.ComboBox;
        }

        public int ItemCount
        {
            get { return items.Count; }
        }

        /// <summary>Adds an item; the first item becomes the selection.</summary>
        public void AddItem(string text, object data)
        {
            ComboBoxItem item = new ComboBoxItem();
            // Null text is stored as empty, so rendering and ContainsItem never meet null.
            item.ItemText = text ?? string.Empty;
            item.ItemData = data;
            items.Add(item);
            if (selected < 0)
                selected = 0;
        }

        public void Clear()
        {
            items.Clear();
            selected = -1;
            highlighted = -1;
            firstShown = 0;
            opened = false;
        }

        public bool ContainsItem(string text)
        {
            // String == compares exactly and case-sensitively.
            return items.Exists(i => i.ItemText == text);
        }

        public void SetSelected(int index)
        {
            if (index < 0 || index >= items.Count)
                throw new ArgumentOutOfRangeException("index", index, "The combo box has " + items.Count + " items.");
            selected = index;
        }

        /// <summary>Selects the first item whose data equals the value; no match keeps the selection.</summary>
        public void SetSelectedByData(object data)
        {
            // object.Equals matches null to null, so passing null selects the first item whose
            // data is null.
            int index = items.FindIndex(i => object.Equals(i.ItemData, data));
            if (index >= 0)
                selected = index;
        }

        public object GetSelectedData()
        {
            return selected >= 0 ? items[selected].ItemData : null;
        }

        public ComboBoxItem GetSelectedItem()
        {
            return selected >= 0 ? items[selected] : null;
        }

        void SelectFromInput(int index)
        {
            if (items.Count == 0)
                return;
            // Clamping stops the keys and the wheel at the ends: with 4 items, selected 3 and Down
            // gives 4, clamped to 3, equal to the selection, so nothing is raised.
            index = Math.Max(0, Math.Min(items.Count - 1, index));
            if (index == selected)
                return;
            selected = index;
            OnLuaChanged();
        }

        #region Layout

        int ItemHeight
        {
            get { return LineHeight; }
        }

        Rectangle ButtonRectangle
        {
            get
            {
                // The button is a square on the right edge; a 120x20 box gives a 20x20 button
                // whose X is Right - 20.
                int side = Math.Min(boundingBox.Height, boundingBox.Width);
                return new Rectangle(boundingBox.Right - side, boundingBox.Y, side, boundingBox.Height);
            }
        }

        Rectangle DropRectangle
        {
            // With 10 items and ItemHeight 16 the list is 6 rows, so 96 pixels tall, starting just
            // below the box.
            get { return new Rectangle(boundingBox.X, boundingBox.Bottom, boundingBox.Width, Math.Min(items.Count, VisibleItems) * ItemHeight); }
        }

        /// <summary>The item under a point of the open list (dialog coordinates); -1 for none.</summary>
        int ItemAt(Point pt)
        {
            Rectangle drop = DropRectangle;
            if (!drop.Contains(pt))
                return -1;
            // With drop.Y 40, point Y 75 and ItemHeight 16, the row is 35 / 16 = 2, which with
            // firstShown 3 gives item 5.
            int index = firstShown + (pt.Y - drop.Y) / ItemHeight;
            // A row past the last item hits no item.
            return index < items.Count ? index : -1;
        }

        void ShowSelection()
        {
            // Scrolls only as far as needed to bring the selection into view: selected 8 with
            // firstShown 0 gives firstShown 3, showing items 3 to 8.
            if (selected < firstShown)
                firstShown = Math.Max(0, selected);
            else if (selected >= firstShown + VisibleItems)
                firstShown = selected - VisibleItems + 1;
        }

        /// <summary>While open, the list counts as part of the control.</summary>
        public override bool ContainsPoint(Point pt)
        {
            return boundingBox.Contains(pt) || (opened && DropRectangle.Contains(pt));
        }

        #endregion

        #region Input

        public override bool OnMouseDown(MouseEventArgs e)
        {
            bool handled = false;
            if (Enabled)
            {
                // Checked before the box, so a click on the list picks the row under it, if any,
                // and always closes the list.
                if (opened && DropRectangle.Contains(e.Location))
                {
                    int index = ItemAt(e.Location);
                    if (index >= 0)
                        SelectFromInput(index);
                    opened = false;
                    handled = true;
                }
                else if (boundingBox.Contains(e.Location))
                {
                    // A click on the box toggles the list, and an empty box never opens; the
                    // highlight returns to the selection and the view scrolls to it.
                    opened = !opened && items.Count > 0;
                    highlighted = selected;
                    ShowSelection();
                    // Focus is needed because OnKeyDown ignores keys without hasFocus.
                    Dialog.RequestFocus(this);
                    handled = true;
                }
                else
                    opened = false;
            }
            // The script call comes first so that it runs even when the click is already handled.
            return LuaMouseDownEvent(e) || handled;
        }

        /// <summary>The mouse moves over the open list (control coordinates): the item under it lights up.</summary>
        public override bool OnMouseMove(MouseEventArgs e)
        {
            if (opened)
                highlighted = ItemAt(new Point(e.X + boundingBox.X, e.Y + boundingBox.Y));
            return LuaMouseMoveEvent(e) || opened;
        }

        public override bool OnMouseWheel(MouseEventArgs e)
        {
            if (!Enabled || items.Count == 0)
                return false;
            // A positive delta moves up: while open it scrolls the view towards the top, kept
            // within 0 to Count - VisibleItems; while closed it selects earlier items.
            int steps = e.Delta / Dialog.WheelDelta;
            if (opened)
                firstShown = Math.Max(0, Math.Min(Math.Max(0, items.Count - VisibleItems), firstShown - steps));
            else
                SelectFromInput(selected - steps);
            return true;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (!Enabled || !hasFocus || items.Count == 0)
                return false;
            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Left:
                    SelectFromInput(selected - 1);
                    break;
                case Keys.Down:
                case Keys.Right:
                    SelectFromInput(selected + 1);
                    break;
                case Keys.Home:
                    SelectFromInput(0);
                    break;
                case Keys.End:
                    SelectFromInput(items.Count - 1);
                    break;
                case Keys.Return:
                case Keys.Space:
                    opened = !opened;
                    break;
                case Keys.Escape:
                    // When the list is closed Escape stays unhandled, so the dialog can act on it.
                    if (!opened)
                        return false;
                    opened = false;
                    break;
                default:
                    return false;
            }
            // After every handled key the highlight follows the selection and the view keeps the
            // selection visible.
            highlighted = selected;
            ShowSelection();
            return true;
        }

        public override void OnFocusOut()
        {
            base.OnFocusOut();
            // Closing the list here stops ContainsPoint from claiming clicks on the list after
            // focus has moved on.
            opened = false;
        }

        #endregion

        /// <summary>The box with its button and the selected text; when open, the list below it.</summary>
        public override void Render(Device device, float elapsedTime)
        {
            // An open list shows the box in the pressed state.
            ControlState state = opened ? ControlState.Pressed : CurrentState;
            Element main = BlendedElement(MainElement, state, elapsedTime);
            // A null main element means nothing of the control is drawn, not even the list.
            if (main == null)
                return;
            parentDialog.DrawSprite(main, boundingBox);

            Rectangle button = ButtonRectangle;
            Element buttonElement = this[ButtonElement];
            if (buttonElement != null)
            {
                buttonElement.TextureColor.Blend(state, elapsedTime);
                parentDialog.DrawSprite(buttonElement, button);
            }

            // The text starts 4 pixels in and ends at the button; Math.Max keeps the width from
            // going negative in a narrow box.
            Rectangle text = new Rectangle(boundingBox.X + 4, boundingBox.Y, Math.Max(0, button.X - boundingBox.X - 4), boundingBox.Height);
            if (selected >= 0)
                DrawLine(items[selected].ItemText, main, text, state);

            if (!opened)
                return;
            Element drop = this[DropdownElement] ?? main;
            // The list always fades towards Normal, whatever state the box shows.
            drop.TextureColor.Blend(ControlState.Normal, elapsedTime);
            drop.FontColor.Blend(ControlState.Normal, elapsedTime);
            parentDialog.DrawSprite(drop, DropRectangle);
            Element selection = this[SelectionElement];
            for (int i = firstShown; i < items.Count && i < firstShown + VisibleItems; i++)
            {
                Rectangle row = new Rectangle(boundingBox.X, boundingBox.Bottom + (i - firstShown) * ItemHeight, boundingBox.Width, ItemHeight);
                // Lights the highlighted row, or the selected row while nothing is highlighted.
                if (selection != null && (i == highlighted || (highlighted < 0 && i == selected)))
                {
                    selection.TextureColor.Blend(ControlState.Normal, elapsedTime);
                    parentDialog.DrawSprite(selection, row);
                }
                // The highlight fills the full row; only the text is inset.
                row.X += 4;
                row.Width -= 4;
                DrawLine(items[i].ItemText, drop, row, ControlState.Normal);
            }
        }
    }
}
