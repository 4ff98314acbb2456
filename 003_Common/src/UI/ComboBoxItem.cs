/*
 * Holds one combo box entry (display text, a data object, a layout rectangle and a visibility
 * flag), with Text and Data exposing the fields under a globalized property grid's "Design"
 * category.
 */
using System.Drawing;

namespace Common.UI
{
    public class ComboBoxItem : GlobalizedPropertyGrid.GlobalizedObject
    {
        public Rectangle ItemRect = new Rectangle();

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
				// ItemData must be non-null here; setting Data always stores a string, replacing
				// any other object.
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

        public string ItemText = "ComboBoxItem";
        
        public object ItemData = "";

        public bool IsItemVisible = true;
	}
}
