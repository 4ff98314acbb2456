// Stand-in for the parts of Managed DirectX 9's Direct3D and Direct3DX that the in-game GUI
// (003_Common/src/UI) calls: colour values, the device's render, texture-stage and vertex states,
// user-pointer primitives, state blocks, sprite batches and the D3DX font. Only the members the
// GUI calls. Nothing is drawn: the device keeps its states and counts its draws, a state block
// saves and restores those states, and the font measures its text with System.Drawing so that
// word wrap and alignment work, then records where each string would have been drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>A colour as four floats from 0 to 1.</summary>
    public struct ColorValue
    {
        public float Red, Green, Blue, Alpha;

        public ColorValue(float red, float green, float blue, float alpha)
        {
            Red = red; Green = green; Blue = blue; Alpha = alpha;
        }

        public static ColorValue FromArgb(int argb)
        {
            return new ColorValue(((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, ((argb >> 24) & 0xFF) / 255f);
        }

        public static ColorValue FromColor(Color color)
        {
            return FromArgb(color.ToArgb());
        }

        static int Byte(float value)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
        }

        public int ToArgb()
        {
            return (Byte(Alpha) << 24) | (Byte(Red) << 16) | (Byte(Green) << 8) | Byte(Blue);
        }

        public override string ToString()
        {
            return "A=" + Alpha + " R=" + Red + " G=" + Green + " B=" + Blue;
        }
    }

    public enum Blend { Zero = 1, One = 2, SourceColor = 3, InvSourceColor = 4, SourceAlpha = 5, InvSourceAlpha = 6, DestinationAlpha = 7, InvDestinationAlpha = 8 }

    public enum TextureOperation { Disable = 1, SelectArg1 = 2, SelectArg2 = 3, Modulate = 4 }

    public enum TextureArgument { Diffuse = 0, Current = 1, TextureColor = 2, TFactor = 3 }

    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

    [Flags]
    public enum VertexFormats { None = 0, Position = 0x2, Transformed = 0x4, Normal = 0x10, Diffuse = 0x40, Specular = 0x80, Texture1 = 0x100 }

    public enum StateBlockType { All = 1, PixelState = 2, VertexState = 3 }

    [Flags]
    public enum SpriteFlags { None = 0, DoNotSaveState = 0x1, AlphaBlend = 0x10 }

    /// <summary>Placement of text in its rectangle; the numbers of the Win32 DrawText flags.</summary>
    [Flags]
    public enum DrawTextFormat { Left = 0x0, Center = 0x1, Right = 0x2, VerticalCenter = 0x4, Bottom = 0x8, WordBreak = 0x10, SingleLine = 0x20, NoClip = 0x100 }

    public enum FontWeight { DoNotCare = 0, Thin = 100, Light = 300, Normal = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 900 }

    /// <summary>The render states the GUI sets.</summary>
    public class RenderStateManager
    {
        public bool AlphaBlendEnable, AlphaTestEnable, ZBufferEnable = true;
        public Blend SourceBlend = Blend.One, DestinationBlend = Blend.Zero;

        internal RenderStateManager Copy() { return (RenderStateManager)MemberwiseClone(); }

        internal void CopyFrom(RenderStateManager other)
        {
            AlphaBlendEnable = other.AlphaBlendEnable; AlphaTestEnable = other.AlphaTestEnable; ZBufferEnable = other.ZBufferEnable;
            SourceBlend = other.SourceBlend; DestinationBlend = other.DestinationBlend;
        }
    }

    /// <summary>How one texture stage combines its texture with the vertex colour.</summary>
    public class TextureStateManager
    {
        public TextureOperation ColorOperation = TextureOperation.Modulate, AlphaOperation = TextureOperation.SelectArg1;
        public TextureArgument ColorArgument1 = TextureArgument.TextureColor, ColorArgument2 = TextureArgument.Current;
        public TextureArgument AlphaArgument1 = TextureArgument.TextureColor, AlphaArgument2 = TextureArgument.Current;

        internal TextureStateManager Copy() { return (TextureStateManager)MemberwiseClone(); }

        internal void CopyFrom(TextureStateManager other)
        {
            ColorOperation = other.ColorOperation; AlphaOperation = other.AlphaOperation;
            ColorArgument1 = other.ColorArgument1; ColorArgument2 = other.ColorArgument2;
            AlphaArgument1 = other.AlphaArgument1; AlphaArgument2 = other.AlphaArgument2;
        }
    }

    public class TextureStateManagerCollection
    {
        readonly TextureStateManager[] stages = { new TextureStateManager(), new TextureStateManager(), new TextureStateManager(), new TextureStateManager() };

        public TextureStateManager this[int stage] { get { return stages[stage]; } }

        internal int Count { get { return stages.Length; } }
    }

    public class VertexShader : IDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() { Disposed = true; }
    }

    public class PixelShader : IDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() { Disposed = true; }
    }

    /// <summary>The layout of the vertices drawn next; here the flexible format it was made for.</summary>
    public class VertexDeclaration : IDisposable
    {
        internal VertexDeclaration(VertexFormats format) { Format = format; }

        public VertexFormats Format { get; private set; }
        public bool Disposed { get; private set; }
        public void Dispose() { Disposed = true; }
    }

    public sealed class CustomVertex
    {
        /// <summary>A screen-space vertex with a colour and one texture coordinate.</summary>
        public struct TransformedColoredTextured
        {
            public float X, Y, Z, Rhw, Tu, Tv;
            public int Color;

            public TransformedColoredTextured(float xvalue, float yvalue, float zvalue, float rhwvalue, int c, float u, float v)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Rhw = rhwvalue; Color = c; Tu = u; Tv = v;
            }

            public static readonly VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
        }
    }

    public partial class Device
    {
        readonly RenderStateManager renderState = new RenderStateManager();
        readonly TextureStateManagerCollection textureState = new TextureStateManagerCollection();
        readonly Texture[] stageTextures = new Texture[8];
        VertexFormats vertexFormat;
        VertexDeclaration vertexDeclaration;

        public RenderStateManager RenderState { get { return renderState; } }
        public TextureStateManagerCollection TextureState { get { return textureState; } }
        public VertexShader VertexShader { get; set; }
        public PixelShader PixelShader { get; set; }
        /// <summary>How many primitives DrawUserPrimitives was asked to draw, in all.</summary>
        public int UserPrimitiveCount { get; private set; }

        /// <summary>Setting a flexible vertex format replaces the vertex declaration.</summary>
        public VertexFormats VertexFormat
        {
            get { return vertexFormat; }
            set { vertexFormat = value; vertexDeclaration = null; }
        }

        public VertexDeclaration VertexDeclaration
        {
            get { return vertexDeclaration ?? new VertexDeclaration(vertexFormat); }
            set
            {
                vertexDeclaration = value;
                if (value != null)
                    vertexFormat = value.Format;
            }
        }

        public void SetTexture(int stage, Texture texture)
        {
            stageTextures[stage] = texture;
        }

        /// <summary>Checks that the vertices cover the primitives asked for, then counts them.</summary>
        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
        {
            Array vertices = vertexStreamZeroData as Array;
            if (vertices == null)
                throw new ArgumentException("The vertices must be an array.", "vertexStreamZeroData");
            int needed;
            switch (primitiveType)
            {
                case PrimitiveType.PointList: needed = primitiveCount; break;
                case PrimitiveType.LineList: needed = primitiveCount * 2; break;
                case PrimitiveType.LineStrip: needed = primitiveCount + 1; break;
                case PrimitiveType.TriangleList: needed = primitiveCount * 3; break;
                default: needed = primitiveCount + 2; break;
            }
            if (vertices.Length < needed)
                throw new ArgumentException(primitiveCount + " primitives of type " + primitiveType + " need " + needed + " vertices, not " + vertices.Length + ".");
            UserPrimitiveCount += primitiveCount;
        }

        /// <summary>The texture set on a stage.</summary>
        public Texture GetTexture(int stage) { return stageTextures[stage]; }
    }

    /// <summary>Saves the device's render and texture-stage states (Capture) and puts them back (Apply).</summary>
    public class StateBlock : IDisposable
    {
        readonly Device device;
        RenderStateManager savedRender;
        TextureStateManager[] savedStages;
        VertexFormats savedFormat;
        VertexShader savedVertexShader;
        PixelShader savedPixelShader;

        public StateBlock(Device device, StateBlockType type)
        {
            this.device = device;
            Type = type;
            Capture();
        }

        public StateBlockType Type { get; private set; }
        public bool Disposed { get; private set; }

        public void Capture()
        {
            savedRender = device.RenderState.Copy();
            savedStages = new TextureStateManager[device.TextureState.Count];
            for (int i = 0; i < savedStages.Length; i++)
                savedStages[i] = device.TextureState[i].Copy();
            savedFormat = device.VertexFormat;
            savedVertexShader = device.VertexShader;
            savedPixelShader = device.PixelShader;
        }

        public void Apply()
        {
            device.RenderState.CopyFrom(savedRender);
            for (int i = 0; i < savedStages.Length; i++)
                device.TextureState[i].CopyFrom(savedStages[i]);
            device.VertexFormat = savedFormat;
            device.VertexShader = savedVertexShader;
            device.PixelShader = savedPixelShader;
        }

        public void Dispose() { Disposed = true; }
    }

    public partial class Sprite
    {
        /// <summary>True between Begin and End.</summary>
        public bool Begun { get; private set; }
        public SpriteFlags Flags { get; private set; }
        /// <summary>How many batches were begun.</summary>
        public int BeginCount { get; private set; }

        public void Begin(SpriteFlags flags)
        {
            Begun = true;
            Flags = flags;
            BeginCount++;
        }

        /// <summary>How many times the queued draws were sent on.</summary>
        public int FlushCount { get; private set; }

        /// <summary>Sends the queued draws to the device; here it only counts.</summary>
        public void Flush() { FlushCount++; }

        public void End() { Begun = false; }
    }

    public static partial class TextureLoader
    {
        /// <summary>Loads a texture and hands back what the file held.</summary>
        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey, ref ImageInformation srcInformation)
        {
            srcInformation = ImageInformationFromFile(srcFile);
            return FromFile(device, srcFile, width, height, mipLevels, usage, format, pool, filter, mipFilter, colorKey);
        }
    }

    /// <summary>What a font is: face, height in pixels, weight and slant.</summary>
    public struct FontDescription
    {
        public string FaceName;
        public int Height;
        public FontWeight Weight;
        public bool IsItalic;
    }

    /// <summary>
    /// A text font. It measures with the System.Drawing font of the same face and pixel height; it
    /// draws nothing, but records each string with the rectangle it would fill.
    /// </summary>
    public class Font : IDisposable
    {
        static readonly object measureKey = new object();
        static readonly Bitmap measureBitmap = new Bitmap(1, 1);
        static readonly Graphics measureGraphics = CreateGraphics();
        readonly System.Drawing.Font gdiFont;

        static Graphics CreateGraphics()
        {
            Graphics g = Graphics.FromImage(measureBitmap);
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            return g;
        }

        public Font(Device device, FontDescription description)
        {
            Device = device;
            Description = description;
            FontStyle style = FontStyle.Regular;
            if (description.Weight >= FontWeight.SemiBold)
                style |= FontStyle.Bold;
            if (description.IsItalic)
                style |= FontStyle.Italic;
            gdiFont = new System.Drawing.Font(string.IsNullOrEmpty(description.FaceName) ? "Arial" : description.FaceName,
                Math.Max(1, description.Height), style, GraphicsUnit.Pixel);
        }

        public Device Device { get; private set; }
        public FontDescription Description { get; private set; }
        public bool Disposed { get; private set; }
        /// <summary>False between OnLostDevice and OnResetDevice.</summary>
        public bool Ready { get; private set; } = true;
        /// <summary>How many strings were drawn.</summary>
        public int DrawCount { get; private set; }
        public string LastText { get; private set; }
        /// <summary>Where the last string would have been drawn.</summary>
        public Rectangle LastRectangle { get; private set; }
        public int LastColor { get; private set; }
        /// <summary>Every line of the last string as it would have been laid out.</summary>
        public List<string> LastLines { get; } = new List<string>();

        Size MeasureLine(string line)
        {
            lock (measureKey)
            {
                using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
                {
                    format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    SizeF size = measureGraphics.MeasureString(line.Length == 0 ? " " : line, gdiFont, new PointF(0, 0), format);
                    int height = (int)Math.Ceiling(Math.Max(size.Height, gdiFont.GetHeight(measureGraphics)));
                    return new Size(line.Length == 0 ? 0 : (int)Math.Ceiling(size.Width), height);
                }
            }
        }

        /// <summary>The lines of the text: at line breaks, and with WordBreak also where a line would pass width.</summary>
        List<string> Lines(string text, DrawTextFormat format, int width)
        {
            List<string> lines = new List<string>();
            string[] paragraphs = (format & DrawTextFormat.SingleLine) != 0
                ? new[] { text.Replace("\r", "").Replace("\n", " ") }
                : text.Replace("\r\n", "\n").Split('\n');
            foreach (string paragraph in paragraphs)
            {
                if ((format & DrawTextFormat.WordBreak) == 0 || width <= 0)
                {
                    lines.Add(paragraph);
                    continue;
                }
                string current = null;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = current == null ? word : current + " " + word;
                    if (current != null && MeasureLine(candidate).Width > width)
                    {
                        lines.Add(current);
                        current = word;
                    }
                    else
                        current = candidate;
                }
                lines.Add(current ?? "");
            }
            return lines;
        }

        Size Measure(List<string> lines)
        {
            int width = 0, height = 0;
            foreach (string line in lines)
            {
                Size size = MeasureLine(line);
                width = Math.Max(width, size.Width);
                height += size.Height;
            }
            return new Size(width, height);
        }

        /// <summary>The size the text takes, placed at (0, 0).</summary>
        public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, int color)
        {
            return new Rectangle(Point.Empty, Measure(Lines(text ?? "", format, 0)));
        }

        public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, Color color)
        {
            return MeasureString(sprite, text, format, color.ToArgb());
        }

        /// <summary>Lays the text out in the rectangle and records it; returns the height of the text.</summary>
        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, int color)
        {
            if (Disposed)
                throw new ObjectDisposedException("Font");
            text = text ?? "";
            List<string> lines = Lines(text, format, rect.Width);
            Size size = Measure(lines);
            int x = rect.X, y = rect.Y;
            if ((format & DrawTextFormat.Center) != 0)
                x = rect.X + (rect.Width - size.Width) / 2;
            else if ((format & DrawTextFormat.Right) != 0)
                x = rect.Right - size.Width;
            if ((format & DrawTextFormat.VerticalCenter) != 0)
                y = rect.Y + (rect.Height - size.Height) / 2;
            else if ((format & DrawTextFormat.Bottom) != 0)
                y = rect.Bottom - size.Height;

            DrawCount++;
            LastText = text;
            LastRectangle = new Rectangle(x, y, size.Width, size.Height);
            LastColor = color;
            LastLines.Clear();
            LastLines.AddRange(lines);
            return size.Height;
        }

        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            return DrawText(sprite, text, rect, format, color.ToArgb());
        }

        public void OnLostDevice() { Ready = false; }
        public void OnResetDevice() { Ready = true; }

        public void Dispose()
        {
            Disposed = true;
            gdiFont.Dispose();
        }
    }
}
