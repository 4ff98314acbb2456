using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using LESprite;

namespace Common.UI
{
    /// <summary>
    /// The dialog's style, caption and colour setters, and the controls it makes and finds by ID.
    /// </summary>
    public partial class Dialog
    {
        /// <summary>
        /// This dialog's copy of the GUI style that was current when it was made: its textures,
        /// the default elements its new controls take, and the caption's element.
        /// </summary>
        internal readonly Elements Elements = Common.UI.Elements.Current.Clone();

        /// <summary>True while the caption is being dragged.</summary>
        internal bool IsDragging
        {
            get { return isDragging; }
        }

        /// <summary>The font node in one of this dialog's font slots (SetFont); -1 when the slot is not set.</summary>
        internal int FontNodeOf(uint slot)
        {
            return slot < fontList.Count ? (int)fontList[(int)slot] : -1;
        }

        #region Caption and colours

        /// <summary>The caption's font; its size is taken in points at 96 pixels per inch.</summary>
        public System.Drawing.Font CaptionFont
        {
            get
            {
                FontNode node = font;
                FontStyle style = node.Weight >= FontWeight.SemiBold ? FontStyle.Bold : FontStyle.Regular;
                if (node.Italic)
                    style |= FontStyle.Italic;
                return new System.Drawing.Font(node.FaceName, node.Height, style, GraphicsUnit.Pixel);
            }
            set
            {
                uint height = (uint)Math.Max(1, Math.Round(value.SizeInPoints * 96f / 72f));
                SetFont(value.Name, height, value.Bold, value.Italic);
            }
        }

        /// <summary>The caption's text and its colour as ARGB.</summary>
        public void SetCaptionText(string text, int argb)
        {
            CaptionText = text ?? string.Empty;
            captionColor = argb;
        }

        public void SetBackgroundColors(ColorValue topLeft, ColorValue topRight, ColorValue bottomLeft, ColorValue bottomRight)
        {
            SetBackgroundColors(Color.FromArgb(topLeft.ToArgb()), Color.FromArgb(topRight.ToArgb()),
                Color.FromArgb(bottomLeft.ToArgb()), Color.FromArgb(bottomRight.ToArgb()));
        }

        /// <summary>One colour for the whole background.</summary>
        public void SetBackgroundColors(ColorValue all)
        {
            Color color = Color.FromArgb(all.ToArgb());
            SetBackgroundColors(color, color, color, color);
        }

        #endregion

        #region Style

        /// <summary>
        /// The dialog's default element of that kind and number, which its controls made
        /// afterwards copy; a slot the style left empty gets a new element (no texture, black text).
        /// </summary>
        public Element GetDefaultElement(ControlType type, uint elementIndex)
        {
            Element element = Elements.GetDefault(type, elementIndex);
            if (element == null)
            {
                element = new Element();
                element.textureRect = new Rectangle(0, 0, DialogResourceManager.BlankSize, DialogResourceManager.BlankSize);
                element.TextureColor.Initialize(new ColorValue(0, 0, 0, 0));
                element.FontColor.Initialize(new ColorValue(0, 0, 0, 1));
                Elements.SetDefault(type, elementIndex, element);
            }
            return element;
        }

        /// <summary>Drops the dialog's default elements; controls made afterwards get none.</summary>
        public void RemoveAllElements()
        {
            Elements.defaultElementList.Clear();
        }

        /// <summary>Drops the dialog's style textures; it draws with the plain white texture node 0.</summary>
        public void ClearTexture()
        {
            Elements.textureList.Clear();
            Elements.textureList.Add(0);
        }

        #endregion

        #region Controls by ID

        /// <summary>Enabling or disabling a control; a disabled control loses focus and hover.</summary>
        public void SetControlEnable(int id, bool enable)
        {
            Control control = GetControl(id);
            if (control == null)
                return;
            control.Enabled = enable;
            if (!enable)
                Release(control);
        }

        /// <summary>Showing or hiding a control; a hidden control loses focus and hover.</summary>
        public void SetControlVisible(int id, bool visible)
        {
            Control control = GetControl(id);
            if (control == null)
                return;
            control.Visible = visible;
            if (!visible)
                Release(control);
        }

        /// <summary>False also when the dialog has no control with that ID.</summary>
        public bool GetControlVisible(int id)
        {
            Control control = GetControl(id);
            return control != null && control.Visible;
        }

        static void Release(Control control)
        {
            if (controlFocus == control)
                ClearFocus();
            if (controlMouseOver == control)
                controlMouseOver = null;
            if (Button.isPressed == control)
                Button.isPressed = null;
        }

        /// <summary>
        /// Removes and disposes the first control with this ID and kind; focus, hover and press
        /// no longer point at it, and the rest keep their Tab order.
        /// </summary>
        public void RemoveControl(int id, ControlType type)
        {
            for (int i = 0; i < controlList.Count; i++)
            {
                Control control = controlList[i] as Control;
                if (control != null && control.ID == id && control.ControlType == type)
                {
                    Release(control);
                    controlList.RemoveAt(i);
                    control.Dispose();
                    for (int j = 0; j < controlList.Count; j++)
                    {
                        Control rest = controlList[j] as Control;
                        if (rest != null)
                            rest.index = (uint)j;
                    }
                    return;
                }
            }
        }

        /// <summary>Gives the control its ID and box, then its place and style in the dialog.</summary>
        T Place<T>(T control, int id, int x, int y, int width, int height) where T : Control
        {
            control.ID = id;
            control.SetLocation(x, y);
            control.SetSize(width, height);
            AddControl(control);
            return control;
        }

        public Button AddButton(int id, string text, int x, int y, int width, int height, Keys hotkey, bool isDefault)
        {
            Button button = new Button(this);
            button.SetText(text);
            button.HotKey = hotkey;
            button.isDefault = isDefault;
            return Place(button, id, x, y, width, height);
        }

        public Button GetButton(int id)
        {
            return GetControl(id) as Button;
        }

        public TextControl GetTextControl(int id)
        {
            return GetControl(id) as TextControl;
        }

        public Label AddStatic(int id, string text, int x, int y, int width, int height)
        {
            Label label = new Label(this);
            label.SetText(text);
            return Place(label, id, x, y, width, height);
        }

        public Label GetStaticText(int id)
        {
            return GetControl(id) as Label;
        }

        public Checkbox AddCheckBox(int id, string text, int x, int y, int width, int height, bool isChecked)
        {
            Checkbox box = new Checkbox(this);
            box.SetText(text);
            box.IsChecked = isChecked;
            return Place(box, id, x, y, width, height);
        }

        public Checkbox GetCheckbox(int id)
        {
            return GetControl(id) as Checkbox;
        }

        public ComboBox AddComboBox(int id, int x, int y, int width, int height)
        {
            return Place(new ComboBox(this), id, x, y, width, height);
        }

        public ComboBox GetComboBox(int id)
        {
            return GetControl(id) as ComboBox;
        }

        public Textbox AddEditBox(int id, string text, int x, int y, int width, int height)
        {
            Textbox box = new Textbox(this);
            box.Text = text;
            return Place(box, id, x, y, width, height);
        }

        public Textbox GetTextBox(int id)
        {
            return GetControl(id) as Textbox;
        }

        /// <summary>A radio button of the group; checking it clears the group's others.</summary>
        public RadioButton AddRadioButton(int id, uint buttonGroup, string text, int x, int y, int width, int height, bool isChecked)
        {
            RadioButton radio = new RadioButton(this);
            radio.ButtonGroup = buttonGroup;
            radio.SetText(text);
            Place(radio, id, x, y, width, height);
            radio.IsChecked = isChecked;
            return radio;
        }

        public RadioButton GetRadioButton(int id)
        {
            return GetControl(id) as RadioButton;
        }

        public Slider AddSlider(int id, int x, int y, int width, int height)
        {
            return Place(new Slider(this), id, x, y, width, height);
        }

        public Slider GetSlider(int id)
        {
            return GetControl(id) as Slider;
        }

        public ListBox AddListBox(int id, int x, int y, int width, int height)
        {
            return Place(new ListBox(this), id, x, y, width, height);
        }

        public ListBox GetListBox(int id)
        {
            return GetControl(id) as ListBox;
        }

        /// <summary>A picture of the texture region uvw (used when not animated), drawn in white.</summary>
        public Picture AddPictureArea(int id, int x, int y, int width, int height, Rectangle uvw, Animated texture)
        {
            Picture picture = new Picture(this);
            picture.UVW = uvw;
            picture.Texture = texture;
            picture.Color = Color.White;
            return Place(picture, id, x, y, width, height);
        }

        public Picture GetPictureArea(int id)
        {
            return GetControl(id) as Picture;
        }

        #endregion
    }
}
