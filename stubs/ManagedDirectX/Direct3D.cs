// Stand-in for Managed DirectX 9's Direct3D (namespace Microsoft.DirectX.Direct3D), which no package
// registry serves and which needs Windows. Only the members this project calls. The device and the
// sprite keep their state and draw nothing; a texture keeps its size and its pixels, read from the
// image file through System.Drawing, so that locking a surface hands back the picture.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }
    [Flags]
    public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40, MixedVertexProcessing = 0x80, PureDevice = 0x10 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    public enum Usage { None = 0, RenderTarget = 1, DepthStencil = 2, QueryPostPixelShaderBlending = 0x80000 }
    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2, Scratch = 3 }
    public enum Filter { None = 1, Point = 2, Linear = 3 }
    public enum Format
    {
        Unknown = 0, R8G8B8 = 20, A8R8G8B8 = 21, X8R8G8B8 = 22, R5G6B5 = 23, X1R5G5B5 = 24, A1R5G5B5 = 25, A2R10G10B10 = 35,
        // The depth-stencil formats, with the numbers of DepthFormat, so one value reads the same as either type.
        D32 = 71, D15S1 = 73, D24S8 = 75, D24X8 = 77, D24X4S4 = 79, D16 = 80
    }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3 }
    public enum LockFlags { None = 0, ReadOnly = 16 }

    public class TextureFilterCaps
    {
        public bool SupportsMinifyPoint = true, SupportsMinifyLinear = true, SupportsMinifyAnisotropic;
        public bool SupportsMagnifyPoint = true, SupportsMagnifyLinear = true, SupportsMagnifyAnisotropic;
    }

    public struct DeviceCaps
    {
        public bool SupportsHardwareTransformAndLight { get { return true; } }
        public bool SupportsPureDevice { get { return false; } }
    }

    /// <summary>What the stand-in device can do: a plain hardware device without a pure mode.</summary>
    public partial class Caps
    {
        public int AdapterOrdinal;
        public DeviceType DeviceType = DeviceType.Hardware;
        public DeviceCaps DeviceCaps;
        public TextureFilterCaps TextureFilterCaps = new TextureFilterCaps();
        public Version VertexShaderVersion = new Version(2, 0);
    }

    public partial class PresentParameters
    {
        public bool Windowed = true;
        public SwapEffect SwapEffect = SwapEffect.Discard;
        public int BackBufferWidth, BackBufferHeight;
        public Format BackBufferFormat = Format.X8R8G8B8;

        public PresentParameters Clone() { return (PresentParameters)MemberwiseClone(); }
    }

    public class SamplerStateManager
    {
        public TextureFilter MinFilter, MagFilter;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
    }

    public partial class Device : IDisposable
    {
        readonly SamplerStateManager[] samplers = { new SamplerStateManager(), new SamplerStateManager(), new SamplerStateManager(), new SamplerStateManager() };

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            DeviceCaps = Manager.GetDeviceCaps(adapter, deviceType);
            DeviceCaps.AdapterOrdinal = adapter;
            RenderWindow = renderWindow;
            BehaviorFlags = behaviorFlags;
            PresentationParameters = presentationParameters.Length > 0 ? presentationParameters[0] : new PresentParameters();
        }

        public Caps DeviceCaps { get; private set; }
        public Control RenderWindow { get; private set; }
        public CreateFlags BehaviorFlags { get; private set; }
        public PresentParameters PresentationParameters { get; private set; }
        public SamplerStateManager[] SamplerState { get { return samplers; } }
        public Transforms Transform { get; } = new Transforms();
        public bool Disposed { get; private set; }

        public void Dispose() { Disposed = true; }
    }

    public partial class AdapterInformation
    {
        public int Adapter { get; internal set; }
    }

    public partial class AdapterListCollection
    {
        public AdapterInformation Default { get; } = new AdapterInformation();
    }

    public static partial class Manager
    {
        public static AdapterListCollection Adapters { get; } = new AdapterListCollection();

        /// <summary>
        /// The same caps come back for any adapter and device type, only echoing those two;
        /// Direct3D asks the driver what the device can do.
        /// </summary>
        public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            return new Caps { AdapterOrdinal = adapter, DeviceType = deviceType };
        }
    }

    public struct SurfaceDescription
    {
        public int Width, Height;
        public Format Format;
    }

    public struct ImageInformation
    {
        public int Width, Height, MipLevels;
        public Format Format;
    }

    /// <summary>A texture: its size and its ARGB pixels, row by row.</summary>
    public partial class Texture : IDisposable
    {
        internal readonly int[] Pixels;

        internal Texture(Device device, int width, int height)
        {
            Device = device;
            Pixels = new int[width * height];
            Description = new SurfaceDescription { Width = width, Height = height, Format = Format.A8R8G8B8 };
        }

        internal Texture(Device device, Bitmap image, int width, int height, int colorKey)
            : this(device, width, height)
        {
            using (Bitmap sized = new Bitmap(image, width, height))
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int c = sized.GetPixel(x, y).ToArgb();
                        Pixels[y * width + x] = colorKey != 0 && c == colorKey ? 0 : c;
                    }
        }

        public Texture(Device device, Bitmap image, Usage usage, Pool pool)
            : this(device, image, image.Width, image.Height, 0)
        {
        }

        public Device Device { get; private set; }
        public SurfaceDescription Description { get; private set; }
        public bool Disposed { get; private set; }

        /// <summary>
        /// Any level gives the whole texture's description; Direct3D describes the level asked for,
        /// smaller at each step down the mip chain.
        /// </summary>
        public SurfaceDescription GetLevelDescription(int level) { return Description; }
        public Surface GetSurfaceLevel(int level) { return new Surface(this); }
        public void Dispose() { Disposed = true; }
    }

    public class CubeTexture : Texture
    {
        internal CubeTexture(Device device, Bitmap image, int size, int colorKey) : base(device, image, size, size, colorKey) { }
    }

    public partial class Surface : IDisposable
    {
        readonly Texture owner;
        internal Surface(Texture owner) { this.owner = owner; }

        public SurfaceDescription Description { get { return owner.Description; } }
        public bool Locked { get; private set; }
        public bool Disposed { get; private set; }

        /// <summary>The texture's pixels as ints; the pitch is width * 4 bytes.</summary>
        public Array LockRectangle(Type typeLock, LockFlags flags, out int pitch, params int[] ranks)
        {
            pitch = owner.Description.Width * 4;
            Locked = true;
            // typeLock, flags and ranks are ignored: the texture's own int array comes back, so
            // writes land in it at once even under ReadOnly; Direct3D returns an array of the type
            // and ranks asked for.
            return owner.Pixels;
        }

        public void UnlockRectangle() { Locked = false; }
        public void Dispose() { Disposed = true; }
    }

    public static partial class TextureLoader
    {
        static Bitmap Read(Stream stream)
        {
            using (Image image = Image.FromStream(stream))
                return new Bitmap(image);
        }

        static Bitmap Read(string file)
        {
            using (FileStream stream = File.OpenRead(file))
                return Read(stream);
        }

        static ImageInformation Info(Bitmap image)
        {
            return new ImageInformation { Width = image.Width, Height = image.Height, MipLevels = 1, Format = Format.A8R8G8B8 };
        }

        public static ImageInformation ImageInformationFromFile(string srcFile)
        {
            using (Bitmap image = Read(srcFile)) return Info(image);
        }

        public static ImageInformation ImageInformationFromStream(Stream stream)
        {
            using (Bitmap image = Read(stream)) return Info(image);
        }

        static Texture Make(Device device, Bitmap image, int width, int height, int colorKey)
        {
            using (image)
                return new Texture(device, image, width > 0 ? width : image.Width, height > 0 ? height : image.Height, colorKey);
        }

        /// <summary>
        /// Only the size and colour key are used: mipLevels, usage, format, pool and both filters
        /// are ignored and the image is scaled by System.Drawing; Direct3D honours them and builds
        /// the mip levels asked for.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return Make(device, Read(srcFile), width, height, colorKey);
        }

        public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return Make(device, Read(stream), width, height, colorKey);
        }

        /// <summary>
        /// One square picture is made from the file; Direct3D loads the six faces of a cube map.
        /// </summary>
        public static CubeTexture FromCubeFile(Device device, string srcFile, int size, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            using (Bitmap image = Read(srcFile))
                return new CubeTexture(device, image, size > 0 ? size : image.Width, colorKey);
        }
    }

    /// <summary>Batches sprite draws; keeps its transform, draws nothing.</summary>
    public partial class Sprite : IDisposable
    {
        public Sprite(Device device) { Device = device; }

        public Device Device { get; private set; }
        public Matrix Transform { get; set; } = Matrix.Identity;
        public bool Disposed { get; private set; }
        /// <summary>How many draws were asked of this sprite.</summary>
        public int DrawCount { get; private set; }
        /// <summary>The source rectangle and the colour (ARGB) of the last draw.</summary>
        public Rectangle LastSource { get; private set; }
        public int LastColor { get; private set; }

        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color) { Draw(srcTexture, srcRectangle, center, position, color.ToArgb()); }
        /// <summary>
        /// The texture, centre and position are ignored; Direct3D queues the sprite to be drawn.
        /// </summary>
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, int color) { DrawCount++; LastSource = srcRectangle; LastColor = color; }
        public void Dispose() { Disposed = true; }
    }
}
