/*
 * Shows a piece of localized text inside a dialog, and the label never takes focus. Text set
 * through SetText or the Text property is first looked up in the language table, and each "<br>"
 * in it becomes a newline. Render sets the text element's font colour for the normal or disabled
 * state, then asks the parent dialog to draw the string in the bounding box. AlignText and the
 * FontHAlign setter both rewrite the same element's text format, so whichever runs last decides
 * the alignment.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common.UI
{
    public class Label : TextControl
    {

        public const int TextElement = 0;

        /// <summary>
        /// Holds the translated text, not the key passed to SetText. It is null when the language
        /// lookup returns null.
        /// </summary>
        protected string textData;

        protected bool l;

        public string Tag;

        public Label(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.Label;
            parentDialog = parent;
            textData = string.Empty;
            NavigationStop = true;
            // Render, AlignText and FontHAlign all read the element at index TextElement; the
            // dialog gives it from its style's default Label element when it adds the label.
        }

        public override void Render(Device device, float elapsedTime)
        {
            // In the editor a hidden label is still drawn, so it can be placed and edited.
            if (!Visible && !App.ISEDITOR) return;
            // A font node of -1 means no font is assigned, so nothing is drawn.
            if (TextFontNode == -1) return;

            ControlState s=ControlState.Normal;
            // A disabled label draws in the element's disabled colour state.
            if(!Enabled)s=ControlState.Disabled;

            Element el = (Element)elementList[TextElement];
            el.FontColor.Blend(s, elapsedTime);

            parentDialog.DrawText(textData, el, boundingBox, TextFontNode, fontColor, WrapText);
        }

        /// <summary>
        /// Only Left and Center are matched, so any other Align value, Right included, falls
        /// through to right alignment. The colour blend with zero elapsed time runs before the
        /// format change, as it does in the FontHAlign setter.
        /// </summary>
        public void AlignText(GameWindow.Align _align)
        {
            ControlState s = ControlState.Normal;
            if (!Enabled) s = ControlState.Disabled;

            Element el = (Element)elementList[TextElement];
            el.FontColor.Blend(s, 0);

            if (_align== GameWindow.Align.Left)
            {
                el.textFormat = DrawTextFormat.Left;
            }
            else if (_align == GameWindow.Align.Center)
            {
                el.textFormat = DrawTextFormat.Center;
            }
            else el.textFormat = DrawTextFormat.Right;
        }

        /// <summary>
        /// Returns the format's name as text, for example "Center" after AlignText(Center).
        /// </summary>
        public string GetAlign()
        {
            Element el = (Element)elementList[TextElement];
            return el.textFormat.ToString();
        }

        public string GetTextCopy()
        {
            // string.Copy returns a separate string instance with the same characters, and it
            // throws when textData is null.
            return string.Copy(textData);
        }


        public void SetText(string newText)
        {
            // The argument is treated as a key for the language table. A null result leaves the
            // label with null text, not the key.
            string s = Engine.Language.lang.GetString(newText);
            if (s != null)
            {
                // For example, "Line1<br>Line2" becomes two lines joined by Environment.NewLine.
                textData = s.Replace("<br>", Environment.NewLine);
            }
            else textData = null;
        }



        #region Class Properties

        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        [System.ComponentModel.Editor(typeof(DRALETEC.Common.TextEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Text
        {
            get
            {
                return textData;
            }
            set
            {
                // Setting Text goes through the language lookup, so reading it back returns the
                // translated text, not the value that was assigned.
                SetText(value);
            }
        }

        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        public bool WrapText { get; set; }
        

        public override bool CanHaveFocus
        {
            get { return false; }
        }

        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        public System.Windows.Forms.HorizontalAlignment FontHAlign
        {
            set
            {
                ControlState s = ControlState.Normal;
                if (!Enabled) s = ControlState.Disabled;

                Element el = (Element)elementList[TextElement];
                el.FontColor.Blend(s, 0);

                if (value == System.Windows.Forms.HorizontalAlignment.Left)
                {
                    el.textFormat = DrawTextFormat.Left;
                }
                else if (value == System.Windows.Forms.HorizontalAlignment.Center)
                {
                    el.textFormat = DrawTextFormat.Center;
                }
                else el.textFormat = DrawTextFormat.Right;

            }
            get
            {
                Element el = (Element)elementList[TextElement];
                // Maps the format back by its name: any format whose text contains "Center" reads
                // as Center, then any containing "Right" reads as Right, and every other format,
                // Left included, reads as Left.
                if (el.textFormat.ToString().Contains("Center")) return System.Windows.Forms.HorizontalAlignment.Center;
                if (el.textFormat.ToString().Contains("Right")) return System.Windows.Forms.HorizontalAlignment.Right;

                return System.Windows.Forms.HorizontalAlignment.Left;
            }
        }

        #endregion

    }
}
