/*
 * Holds one list box entry (display text, a data object, a layout rectangle and a selection flag);
 * Text and Data expose the fields under a globalized property grid's "Design" category, and
 * ToString returns the text.
 */
using System.Drawing;

namespace Common.UI
{
    public class ListBoxItem : GlobalizedPropertyGrid.GlobalizedObject
    {
        public Rectangle ItemRect = new Rectangle();
        public bool IsItemSelected = false;

        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        public string Text
        {
            get
            {
                return ItemText;
            }
            set
            {
                ItemText = value;
            }
        }

        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        public string Data
        {
            get
            {
                // Calls ToString on ItemData, so ItemData must be non-null here.
                return ItemData.ToString();
            }
            set
            {
                ItemData = value;
            }
        }

        public override string ToString()
        {
            return Text;
        }
        public string ItemText = "ListBoxItem";

        public object ItemData = "";
    }
}
