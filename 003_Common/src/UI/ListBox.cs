/*
 * Holds the items, the index of the top shown row and the memory of the last press. Mouse presses,
 * arrow and page keys all pass through SelectFromInput, which clamps the index, selects through
 * SelectItem (which also scrolls the row into view) and raises Changed only when the selection
 * moved. The wheel changes only the scroll position. Row height comes from the font's line height,
 * and Render records each drawn row's rectangle on its item.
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
    /// A list of items of which one is selected. A click or the arrow keys select (and raise
    /// Changed); a double click runs LuaDoubleClickEvent; the wheel scrolls.
    /// </summary>
    public class ListBox : ControlChanged
    {
        public const int MainElement = 0;
        public const int SelectionElement = 1;

        /// <summary>
        /// The selection is held in each item's IsItemSelected flag, not in an index field.
        /// </summary>
        readonly List<ListBoxItem> items = new List<ListBoxItem>();
        int firstShown;
        /// <summary>
        /// The item of the last single press; -1 when no press is pending a double click.
        /// </summary>
        int lastClickItem = -1;
        int lastClickTick;

        public ListBox(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.ListBox;
        }

        /// <summary>Runs, with the mouse arguments, when an item is double-clicked.</summary>
        public string LuaDoubleClickEvent { get; set; }

        public int ItemCount
        {
            get { return items.Count; }
        }

        public void AddItem(string text, string data)
        {
            ListBoxItem item = new ListBoxItem();
            // Null text is stored as empty, so drawing always gets a string.
            item.ItemText = text ?? string.Empty;
            item.ItemData = data;
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
            firstShown = 0;
            lastClickItem = -1;
        }

        /// <summary>The selected item; null when none is selected.</summary>
        public ListBoxItem GetSelectedItem()
        {
            int index = GetSelectedIndex(0);
            return index >= 0 ? items[index] : null;
        }

        /// <summary>The first selected index at or after start; -1 when there is none.</summary>
        public int GetSelectedIndex(int start)
        {
            // A negative start counts as 0.
            for (int i = Math.Max(0, start); i < items.Count; i++)
                if (items[i].IsItemSelected)
                    return i;
            return -1;
        }

        /// <summary>Selects one item (clearing the others) and scrolls it into view.</summary>
        public void SelectItem(int index)
        {
            if (index < 0 || index >= items.Count)
                throw new ArgumentOutOfRangeException("index", index, "The list box has " + items.Count + " items.");
            for (int i = 0; i < items.Count; i++)
                items[i].IsItemSelected = i == index;
            // For example, with 5 rows shown, firstShown 0 and index 7, firstShown becomes 3, so
            // rows 3 to 7 show.
            if (index < firstShown)
                firstShown = index;
            else if (index >= firstShown + ShownCount)
                firstShown = index - ShownCount + 1;
        }

        void SelectFromInput(int index)
        {
            if (items.Count == 0)
                return;
            // Clamping keeps Up on the first item and Down on the last item in place. With no
            // selection, index -1 becomes 0.
            index = Math.Max(0, Math.Min(items.Count - 1, index));
            // This must be read before SelectItem, which rewrites the flags.
            bool changed = GetSelectedIndex(0) != index;
            SelectItem(index);
            if (changed)
                OnLuaChanged();
        }

        int ItemHeight
        {
            get { return LineHeight; }
        }

        int ShownCount
        {
            // At least 1, so a box shorter than one line still shows a row and the page keys still
            // move. A height of 100 with 20-pixel lines gives 5.
            get { return Math.Max(1, boundingBox.Height / ItemHeight); }
        }

        /// <summary>The item under a point in dialog coordinates; -1 for none.</summary>
        int ItemAt(Point pt)
        {
            if (!boundingBox.Contains(pt))
                return -1;
            // For example, with box Y 50, rows of 20, pointer Y 95 and firstShown 3, the index is
            // 3 + 45 / 20 = 5.
            int index = firstShown + (pt.Y - boundingBox.Y) / ItemHeight;
            return index < items.Count ? index : -1;
        }

        public override bool OnMouseDown(MouseEventArgs e)
        {
            bool handled = false;
            if (Enabled)
            {
                int index = ItemAt(e.Location);
                if (index >= 0)
                {
                    if (!hasFocus && parentDialog != null && parentDialog.IsUsingKeyboard)
                        Dialog.RequestFocus(this);
                    SelectFromInput(index);

                    // A second press on the same item within the system's double-click time.
                    int now = Environment.TickCount;
                    // The unchecked subtraction keeps the interval right when TickCount wraps past
                    // int.MaxValue.
                    bool doubleClick = index == lastClickItem && (e.Clicks >= 2 || unchecked(now - lastClickTick) <= SystemInformation.DoubleClickTime);
                    // Forgetting the item after a double click makes a third press start a new
                    // pair, not a second double click.
                    lastClickItem = doubleClick ? -1 : index;
                    lastClickTick = now;
                    if (doubleClick)
                        RunLua(LuaDoubleClickEvent, Args.Mouse(this, e));
                    handled = true;
                }
            }
            // The Lua handler runs even when no item was hit. The press counts as handled if
            // either the list or the handler took it.
            return LuaMouseDownEvent(e) || handled;
        }

        public override bool OnMouseWheel(MouseEventArgs e)
        {
            if (items.Count <= ShownCount)
                return false;
            // Positive deltas move firstShown back, toward the top. For example, with 10 items and
            // 5 shown, firstShown stays within 0 to 5.
            firstShown = Math.Max(0, Math.Min(items.Count - ShownCount, firstShown - e.Delta / Dialog.WheelDelta));
            return true;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (!Enabled || !hasFocus || items.Count == 0)
                return false;
            // With no selection this is -1, so Down selects item 0.
            int index = GetSelectedIndex(0);
            switch (e.KeyCode)
            {
                case Keys.Up: SelectFromInput(index - 1); break;
                case Keys.Down: SelectFromInput(index + 1); break;
                case Keys.PageUp: SelectFromInput(index - ShownCount); break;
                case Keys.PageDown: SelectFromInput(index + ShownCount); break;
                case Keys.Home: SelectFromInput(0); break;
                case Keys.End: SelectFromInput(items.Count - 1); break;
                default: return false;
            }
            return true;
        }

        /// <summary>The background, then each item that fits, the selected one on its highlight.</summary>
        public override void Render(Device device, float elapsedTime)
        {
            ControlState state = CurrentState;
            Element main = BlendedElement(MainElement, state, elapsedTime);
            if (main == null)
                return;
            parentDialog.DrawSprite(main, boundingBox);

            Element selection = this[SelectionElement];
            int height = ItemHeight;
            // Only rows from firstShown that fit in the box are drawn.
            for (int i = firstShown; i < items.Count && i < firstShown + ShownCount; i++)
            {
                Rectangle row = new Rectangle(boundingBox.X, boundingBox.Y + (i - firstShown) * height, boundingBox.Width, height);
                if (items[i].IsItemSelected && selection != null)
                {
                    selection.TextureColor.Blend(state, elapsedTime);
                    parentDialog.DrawSprite(selection, row);
                }
                // ItemRect is refreshed only for drawn rows, so items scrolled out of view keep
                // their old rectangle.
                items[i].ItemRect = row;
                // The text is inset 4 pixels from the row's left edge.
                row.X += 4;
                row.Width -= 4;
                DrawLine(items[i].ItemText, main, row, state);
            }
        }
    }
}
