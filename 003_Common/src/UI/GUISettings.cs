using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Common.UI
{
    /// <summary>
    /// Loads the GUI style that dialogs made afterwards take (Elements.Current): texture 0, the
    /// default font, one default element per kind of control and element number, with a colour
    /// per state, and the caption's element. Load() takes the built-in style: plain white
    /// texture, Arial, grey buttons and white boxes with black text. Neither needs a device or a
    /// dialog.
    ///
    /// A style file is text, read on top of the built-in style, one entry a line; "#" starts a
    /// comment; colours are AARRGGBB in hex; rectangles are x y width height in texture pixels;
    /// formats are DrawTextFormat names (Left Center Right VerticalCenter Bottom WordBreak
    /// SingleLine):
    ///   texture &lt;image file, relative to the style file&gt;
    ///   font &lt;face&gt; &lt;height in pixels&gt; [bold] [italic]
    ///   element &lt;ControlType&gt; &lt;number&gt; &lt;rectangle&gt; &lt;texture colour&gt; &lt;text colour&gt; [formats]
    ///   state &lt;ControlType&gt; &lt;number&gt; &lt;ControlState&gt; &lt;texture colour&gt; [text colour]
    ///   caption &lt;rectangle&gt; &lt;texture colour&gt; &lt;text colour&gt; [formats]
    /// "element" sets every state's colour as BlendColor.Initialize does; "state" then changes one.
    /// </summary>
    public class GUISettings
    {
        /// <summary>Makes the built-in style the current one.</summary>
        public void Load()
        {
            Elements.Current = BuiltInStyle();
        }

        /// <summary>
        /// Makes the style file the current style. A relative name is looked for in the game's
        /// media folder, then next to the program. A missing file leaves the built-in style; a
        /// line that cannot be read is reported and skipped.
        /// </summary>
        public void Load(string styleFile)
        {
            string path = Find(styleFile);
            if (path == null)
            {
                LEError.Catch.Error("The GUI style " + styleFile + " was not found; the built-in style is used.", null, false);
                Elements.Current = BuiltInStyle();
                return;
            }
            Elements.Current = Read(path);
        }

        static string Find(string styleFile)
        {
            if (string.IsNullOrEmpty(styleFile))
                return null;
            if (Path.IsPathRooted(styleFile))
                return File.Exists(styleFile) ? styleFile : null;
            string[] candidates =
            {
                (Engine.ProjectPathMediaSafe ?? string.Empty) + styleFile,
                Path.Combine(Application.StartupPath, styleFile),
            };
            foreach (string candidate in candidates)
                if (File.Exists(candidate))
                    return candidate;
            return null;
        }

        #region Built-in style

        static int Argb(uint argb)
        {
            return unchecked((int)argb);
        }

        static Element Make(uint textureColor, uint fontColor, DrawTextFormat format)
        {
            Element element = new Element();
            element.TextureIndex = 0;
            element.FontIndex = 0;
            element.textFormat = format;
            element.textureRect = new Rectangle(0, 0, DialogResourceManager.BlankSize, DialogResourceManager.BlankSize);
            element.TextureColor.Initialize(ColorValue.FromArgb(Argb(textureColor)));
            element.FontColor.Initialize(ColorValue.FromArgb(Argb(fontColor)));
            return element;
        }

        /// <summary>Mouse-over, pressed and focus colours of a texture.</summary>
        static Element Lit(Element element, uint mouseOver, uint pressed, uint focus)
        {
            element.TextureColor.States[(int)ControlState.MouseOver] = ColorValue.FromArgb(Argb(mouseOver));
            element.TextureColor.States[(int)ControlState.Pressed] = ColorValue.FromArgb(Argb(pressed));
            element.TextureColor.States[(int)ControlState.Focus] = ColorValue.FromArgb(Argb(focus));
            return element;
        }

        /// <summary>The built-in style on the white texture node 0 and the Arial font node 0.</summary>
        internal static Elements BuiltInStyle()
        {
            const uint Black = 0xFF000000, White = 0xFFFFFFFF, Face = 0xFFC8C8C8, Clear = 0x00000000, Pick = 0xFF99C2FF;
            const DrawTextFormat Middle = DrawTextFormat.Center | DrawTextFormat.VerticalCenter;
            const DrawTextFormat Line = DrawTextFormat.Left | DrawTextFormat.VerticalCenter;

            Elements style = new Elements();
            style.textureList.Add(0);
            style.DefaultFont = 0;

            style.SetDefault(ControlType.Button, 0, Lit(Make(Face, Black, Middle), 0xFFE0E0E0, 0xFF989898, 0xFFD0D8F0));

            style.SetDefault(ControlType.CheckBox, 0, Lit(Make(White, Black, Line), 0xFFE8F0FF, 0xFFC8C8C8, 0xFFF0F4FF));
            style.SetDefault(ControlType.CheckBox, 1, Make(0xFF202020, Black, Line));
            style.SetDefault(ControlType.RadioButton, 0, Lit(Make(White, Black, Line), 0xFFE8F0FF, 0xFFC8C8C8, 0xFFF0F4FF));
            style.SetDefault(ControlType.RadioButton, 1, Make(0xFF202020, Black, Line));

            style.SetDefault(ControlType.Label, 0, Make(Clear, Black, DrawTextFormat.Left));

            style.SetDefault(ControlType.ComboBox, 0, Lit(Make(White, Black, Line), 0xFFE8F0FF, 0xFFE0E0E0, 0xFFF0F4FF));
            style.SetDefault(ControlType.ComboBox, 1, Lit(Make(Face, Black, Middle), 0xFFE0E0E0, 0xFF989898, Face));
            style.SetDefault(ControlType.ComboBox, 2, Make(White, Black, Line));
            style.SetDefault(ControlType.ComboBox, 3, Make(Pick, Black, Line));

            style.SetDefault(ControlType.EditBox, 0, Lit(Make(White, Black, Line), 0xFFF4F8FF, White, 0xFFFFFFF0));

            style.SetDefault(ControlType.Slider, 0, Make(0xFFA0A0A0, Black, Line));
            style.SetDefault(ControlType.Slider, 1, Lit(Make(Face, Black, Middle), 0xFFE0E0E0, 0xFF989898, 0xFFD0D8F0));

            style.SetDefault(ControlType.ListBox, 0, Make(White, Black, Line));
            style.SetDefault(ControlType.ListBox, 1, Make(Pick, Black, Line));

            // The header quad shows the dialog's HeaderColor; the caption element adds no
            // texture, and its text colour only needs to be visible (the text is CaptionFontColor).
            style.captionElement = Make(Clear, White, Line);
            return style;
        }

        #endregion

        #region Style file

        static int Colour(string text)
        {
            text = text.TrimStart('#');
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);
            return unchecked((int)uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        static int Number(string text)
        {
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        static Rectangle Area(string[] words, int at)
        {
            return new Rectangle(Number(words[at]), Number(words[at + 1]), Number(words[at + 2]), Number(words[at + 3]));
        }

        static DrawTextFormat Format(string[] words, int from, DrawTextFormat none)
        {
            if (words.Length <= from)
                return none;
            DrawTextFormat format = DrawTextFormat.Left;
            for (int i = from; i < words.Length; i++)
                format |= (DrawTextFormat)Enum.Parse(typeof(DrawTextFormat), words[i], true);
            return format;
        }

        static Element FromWords(string[] words, int at, DrawTextFormat none)
        {
            Element element = new Element();
            element.textureRect = Area(words, at);
            element.TextureColor.Initialize(ColorValue.FromArgb(Colour(words[at + 4])));
            element.FontColor.Initialize(ColorValue.FromArgb(Colour(words[at + 5])));
            element.textFormat = Format(words, at + 6, none);
            return element;
        }

        static Elements Read(string path)
        {
            Elements style = BuiltInStyle();
            DialogResourceManager manager = DialogResourceManager.GetGlobalInstance();
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n];
                int comment = line.IndexOf('#');
                if (comment >= 0)
                    line = line.Substring(0, comment);
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                try
                {
                    switch (words[0].ToLowerInvariant())
                    {
                        case "texture":
                            string image = string.Join(" ", words, 1, words.Length - 1);
                            style.textureList[0] = manager.AddTexture(Path.IsPathRooted(image) ? image : Path.Combine(folder, image));
                            break;
                        case "font":
                            int size = Array.FindIndex(words, 1, w => { int v; return int.TryParse(w, out v); });
                            string face = string.Join(" ", words, 1, size - 1);
                            bool bold = Array.Exists(words, w => w.Equals("bold", StringComparison.OrdinalIgnoreCase));
                            bool italic = Array.Exists(words, w => w.Equals("italic", StringComparison.OrdinalIgnoreCase));
                            style.DefaultFont = manager.AddFont(face, (uint)Number(words[size]), bold ? FontWeight.Bold : FontWeight.Normal, italic);
                            break;
                        case "element":
                            ControlType type = (ControlType)Enum.Parse(typeof(ControlType), words[1], true);
                            uint number = (uint)Number(words[2]);
                            Element old = style.GetDefault(type, number);
                            style.SetDefault(type, number, FromWords(words, 3, old != null ? old.textFormat : DrawTextFormat.Left));
                            break;
                        case "state":
                            Element element = style.GetDefault((ControlType)Enum.Parse(typeof(ControlType), words[1], true), (uint)Number(words[2]));
                            if (element == null)
                                throw new FormatException("No element " + words[1] + " " + words[2] + " before this line.");
                            int state = (int)(ControlState)Enum.Parse(typeof(ControlState), words[3], true);
                            element.TextureColor.States[state] = ColorValue.FromArgb(Colour(words[4]));
                            if (words.Length > 5)
                                element.FontColor.States[state] = ColorValue.FromArgb(Colour(words[5]));
                            break;
                        case "caption":
                            style.captionElement = FromWords(words, 1, style.captionElement.textFormat);
                            break;
                        default:
                            throw new FormatException("Unknown entry " + words[0] + ".");
                    }
                }
                catch (Exception ex)
                {
                    if (ex is OutOfMemoryException)
                        throw;
                    LEError.Catch.Error("GUI style " + path + ", line " + (n + 1) + " is skipped: " + ex.Message, ex, false);
                }
            }
            return style;
        }

        #endregion
    }
}
