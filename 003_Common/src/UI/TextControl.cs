using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Common.UI
{
    /// <summary>
    /// A control with text: its font, its text colour and a hot key.
    /// </summary>
    public class TextControl : Control
    {
        /// <summary>Text colour as ARGB.</summary>
        protected int fontColor = Color.Black.ToArgb();
        bool fontColorSet;
        int textFontNode = -1;
        bool textFontNodeSet;
        System.Drawing.Font font;

        public TextControl(Dialog parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The font drawn with; registering it gives TextFontNode. The size is taken in points
        /// at 96 pixels per inch.
        /// </summary>
        public System.Drawing.Font Font
        {
            get { return font; }
            set
            {
                font = value;
                if (value == null)
                {
                    textFontNodeSet = false;
                    return;
                }
                uint height = (uint)Math.Max(1, Math.Round(value.SizeInPoints * 96f / 72f));
                TextFontNode = DialogResourceManager.GetGlobalInstance().AddFont(value.Name, height,
                    value.Bold ? FontWeight.Bold : FontWeight.Normal, value.Italic);
            }
        }

        /// <summary>
        /// The resource manager's font node the text is drawn with; -1 draws no text. Until one
        /// is set it is the dialog's font in the slot of element 0 (Dialog.SetFont), else the
        /// style's font.
        /// </summary>
        public int TextFontNode
        {
            get
            {
                if (textFontNodeSet)
                    return textFontNode;
                Element element = this[0];
                if (parentDialog != null)
                {
                    int node = parentDialog.FontNodeOf(element != null ? element.FontIndex : 0);
                    if (node >= 0)
                        return node;
                    return parentDialog.Elements.DefaultFont;
                }
                return 0;
            }
            set
            {
                textFontNode = value;
                textFontNodeSet = true;
            }
        }

        public Color FontColor
        {
            get { return Color.FromArgb(fontColor); }
            set
            {
                fontColor = value.ToArgb();
                fontColorSet = true;
            }
        }

        /// <summary>The key that works the control (Dialog.OnKeyDown/OnKeyUp); None for none.</summary>
        public Keys HotKey { get; set; }

        /// <summary>The same as HotKey.</summary>
        public Keys Hotkey
        {
            get { return HotKey; }
            set { HotKey = value; }
        }

        /// <summary>Takes the text colour of the style's element 0 unless one was set.</summary>
        public override void OnInitialize()
        {
            base.OnInitialize();
            Element element = this[0];
            if (!fontColorSet && element != null)
                fontColor = element.FontColor.Current.ToArgb();
        }

        /// <summary>The colour text is drawn in: the element's colour while disabled, else FontColor.</summary>
        protected int TextColor(ControlState state, Element element)
        {
            if (state == ControlState.Disabled && element != null)
                return element.FontColor.Current.ToArgb();
            return fontColor;
        }

        /// <summary>The text placement given by HorizontalAlignment and VerticalAlignment.</summary>
        protected DrawTextFormat AlignmentFormat
        {
            get
            {
                DrawTextFormat format = DrawTextFormat.Left;
                if (HorizontalAlignment == System.Windows.Forms.HorizontalAlignment.Center)
                    format |= DrawTextFormat.Center;
                else if (HorizontalAlignment == System.Windows.Forms.HorizontalAlignment.Right)
                    format |= DrawTextFormat.Right;
                if (VerticalAlignment == System.Windows.Forms.VisualStyles.VerticalAlignment.Center)
                    format |= DrawTextFormat.VerticalCenter;
                else if (VerticalAlignment == System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom)
                    format |= DrawTextFormat.Bottom;
                return format;
            }
        }

        /// <summary>The height of one line of text in the control's font, in pixels.</summary>
        protected int LineHeight
        {
            get
            {
                int node = TextFontNode;
                if (node < 0)
                    node = 0;
                return (int)DialogResourceManager.GetGlobalInstance().GetFontNode(node).Height + 4;
            }
        }

        /// <summary>Draws one line of text in the rectangle with the element's placement.</summary>
        protected void DrawLine(string text, Element element, Rectangle rect, ControlState state)
        {
            int node = TextFontNode;
            if (node < 0 || element == null || parentDialog == null)
                return;
            parentDialog.DrawText(text, element, rect, false, node, TextColor(state, element), false);
        }
    }
}
