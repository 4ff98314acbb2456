// Stand-in for the adapter, display-mode and format queries of Managed DirectX 9's Direct3D (Manager.Adapters,
// Manager.Check*) and the presentation settings they go with. One display adapter answers with a small, plausible set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>Depth-stencil formats; the numbers are those of the same names in Format.</summary>
    public enum DepthFormat { Unknown = 0, D32 = 71, D15S1 = 73, D24S8 = 75, D24X8 = 77, D24X4S4 = 79, D16 = 80 }

    public enum MultiSampleType
    {
        None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, FiveSamples = 5, SixSamples = 6,
        SevenSamples = 7, EightSamples = 8, NineSamples = 9, TenSamples = 10, ElevenSamples = 11, TwelveSamples = 12,
        ThirteenSamples = 13, FourteenSamples = 14, FifteenSamples = 15, SixteenSamples = 16
    }

    public enum PresentInterval { Default = 0, One = 1, Two = 2, Three = 4, Four = 8, Immediate = unchecked((int)0x80000000) }

    [Flags]
    public enum PresentFlag { None = 0, LockableBackBuffer = 1, DiscardDepthStencil = 2 }

    public enum ResourceType { Surface = 1, Volume = 2, Textures = 3, VolumeTexture = 4, CubeTexture = 5, VertexBuffer = 6, IndexBuffer = 7 }

    /// <summary>One display mode: size, refresh rate and pixel format.</summary>
    public struct DisplayMode
    {
        public int Width, Height, RefreshRate;
        public Format Format;
    }

    /// <summary>A list of display modes; indexing it by a format gives the modes in that format.</summary>
    public class DisplayModeCollection : IEnumerable
    {
        readonly List<DisplayMode> modes;

        internal DisplayModeCollection(List<DisplayMode> modes) { this.modes = modes; }

        public DisplayModeCollection this[Format format]
        {
            get { return new DisplayModeCollection(modes.FindAll(m => m.Format == format)); }
        }

        public IEnumerator GetEnumerator() { return modes.GetEnumerator(); }
    }

    public class AdapterDetails
    {
        public string Description { get; internal set; }
    }

    /// <summary>
    /// The stand-in display adapter: its desktop mode is the primary screen's size in X8R8G8B8 at
    /// 60 Hz, and it offers 640x480, 800x600, 1024x768 and the desktop size in that format.
    /// </summary>
    public partial class AdapterInformation
    {
        const int RefreshRate = 60;
        const Format DesktopFormat = Format.X8R8G8B8;

        public AdapterDetails Information
        {
            get { return new AdapterDetails { Description = "stand-in display adapter" }; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get
            {
                Rectangle bounds = Screen.PrimaryScreen.Bounds;
                return new DisplayMode { Width = bounds.Width, Height = bounds.Height, RefreshRate = RefreshRate, Format = DesktopFormat };
            }
        }

        public DisplayModeCollection SupportedDisplayModes
        {
            get
            {
                List<DisplayMode> modes = new List<DisplayMode>();
                foreach (Size size in new[] { new Size(640, 480), new Size(800, 600), new Size(1024, 768) })
                    modes.Add(new DisplayMode { Width = size.Width, Height = size.Height, RefreshRate = RefreshRate, Format = DesktopFormat });
                DisplayMode current = CurrentDisplayMode;
                if (!modes.Contains(current))
                    modes.Add(current);
                modes.Sort((a, b) => a.Width != b.Width ? a.Width.CompareTo(b.Width) : a.Height.CompareTo(b.Height));
                return new DisplayModeCollection(modes);
            }
        }
    }

    /// <summary>The adapters: exactly one, which is also Default.</summary>
    public partial class AdapterListCollection
    {
        public int Count { get { return 1; } }

        public AdapterInformation this[int index]
        {
            get
            {
                if (index != 0)
                    throw new ArgumentOutOfRangeException("index", "There is one adapter, number 0.");
                return Default;
            }
        }
    }

    public class PresentIntervalCaps
    {
        public bool SupportsIntervalImmediate = true, SupportsIntervalOne = true;
        public bool SupportsIntervalTwo, SupportsIntervalThree, SupportsIntervalFour;
    }

    public partial class Caps
    {
        public PresentIntervalCaps PresentationIntervals = new PresentIntervalCaps();
    }

    public partial class PresentParameters
    {
        public int FullScreenRefreshRateInHz;
        public MultiSampleType MultiSample = MultiSampleType.None;
        public int MultiSampleQuality;
        public PresentFlag PresentFlag = PresentFlag.None;
        public PresentInterval PresentationInterval = PresentInterval.Default;
        public bool EnableAutoDepthStencil;
        /// <summary>
        /// A Format (D16, D24S8, D32...), which converts to DepthFormat by a cast: the callers store
        /// values read from Format lists here and cast it to DepthFormat where they compare.
        /// </summary>
        public Format AutoDepthStencilFormat = Format.Unknown;
    }

    /// <summary>Reads the vertex-processing choice out of a set of CreateFlags.</summary>
    public struct BehaviorFlags
    {
        readonly CreateFlags flags;

        public BehaviorFlags(CreateFlags flags) { this.flags = flags; }

        public bool PureDevice { get { return (flags & CreateFlags.PureDevice) != 0; } }
        public bool HardwareVertexProcessing { get { return (flags & CreateFlags.HardwareVertexProcessing) != 0; } }
        public bool SoftwareVertexProcessing { get { return (flags & CreateFlags.SoftwareVertexProcessing) != 0; } }
        public bool MixedVertexProcessing { get { return (flags & CreateFlags.MixedVertexProcessing) != 0; } }
    }

    /// <summary>
    /// What the stand-in adapter supports: a hardware device only; the desktop format X8R8G8B8;
    /// back buffers X8R8G8B8, A8R8G8B8 and R5G6B5 (16-bit ones windowed only); depth buffers D16,
    /// D24S8 and D32 (a 16-bit render target pairs with D16 only); multisampling None and
    /// FourSamples with one quality level each, except FourSamples with D32.
    /// </summary>
    public static partial class Manager
    {
        static readonly Format[] displayFormats = { Format.X8R8G8B8 };
        static readonly Format[] surfaceFormats = { Format.X8R8G8B8, Format.A8R8G8B8, Format.R5G6B5 };
        static readonly DepthFormat[] depthFormats = { DepthFormat.D16, DepthFormat.D24S8, DepthFormat.D32 };
        static readonly MultiSampleType[] multiSampleTypes = { MultiSampleType.None, MultiSampleType.FourSamples };

        static bool IsDevice(int adapter, DeviceType deviceType, Format adapterFormat)
        {
            return adapter >= 0 && adapter < Adapters.Count && deviceType == DeviceType.Hardware
                && Array.IndexOf(displayFormats, adapterFormat) >= 0;
        }

        static int BitsPerPixel(Format format)
        {
            return format == Format.R5G6B5 || format == Format.X1R5G5B5 || format == Format.A1R5G5B5 ? 16 : 32;
        }

        /// <summary>Can a device of this type show backBufferFormat on a display in displayFormat?</summary>
        public static bool CheckDeviceType(int adapter, DeviceType checkType, Format displayFormat, Format backBufferFormat, bool windowed)
        {
            if (!IsDevice(adapter, checkType, displayFormat) || Array.IndexOf(surfaceFormats, backBufferFormat) < 0)
                return false;
            // Full screen, the back buffer has the display's colour depth.
            return windowed || BitsPerPixel(backBufferFormat) == BitsPerPixel(displayFormat);
        }

        /// <summary>Can a resource in checkFormat be made with this usage (textures, surfaces, render targets)?</summary>
        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
        {
            if ((usage & Usage.DepthStencil) != 0)
                return CheckDeviceFormat(adapter, deviceType, adapterFormat, usage, resourceType, (DepthFormat)checkFormat);
            return IsDevice(adapter, deviceType, adapterFormat) && Array.IndexOf(surfaceFormats, checkFormat) >= 0;
        }

        /// <summary>Can a depth-stencil surface in checkFormat be made (usage must include DepthStencil)?</summary>
        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, DepthFormat checkFormat)
        {
            return IsDevice(adapter, deviceType, adapterFormat) && (usage & Usage.DepthStencil) != 0
                && resourceType == ResourceType.Surface && Array.IndexOf(depthFormats, checkFormat) >= 0;
        }

        /// <summary>Can this depth-stencil format be used with a render target in renderTargetFormat?</summary>
        public static bool CheckDepthStencilMatch(int adapter, DeviceType deviceType, Format adapterFormat, Format renderTargetFormat, DepthFormat depthStencilFormat)
        {
            if (!IsDevice(adapter, deviceType, adapterFormat) || Array.IndexOf(surfaceFormats, renderTargetFormat) < 0
                || Array.IndexOf(depthFormats, depthStencilFormat) < 0)
                return false;
            return BitsPerPixel(renderTargetFormat) == 32 || depthStencilFormat == DepthFormat.D16;
        }

        /// <summary>Can a surface in surfaceFormat be multisampled this way; how many quality levels?</summary>
        public static bool CheckDeviceMultiSampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultiSampleType multiSampleType, out int qualityLevels)
        {
            bool supported = adapter >= 0 && adapter < Adapters.Count && deviceType == DeviceType.Hardware
                && Array.IndexOf(surfaceFormats, surfaceFormat) >= 0 && Array.IndexOf(multiSampleTypes, multiSampleType) >= 0;
            qualityLevels = supported ? 1 : 0;
            return supported;
        }

        /// <summary>Can a depth-stencil surface in depthFormat be multisampled this way?</summary>
        public static bool CheckDeviceMultiSampleType(int adapter, DeviceType deviceType, DepthFormat depthFormat, bool windowed, MultiSampleType multiSampleType, out int qualityLevels)
        {
            bool supported = adapter >= 0 && adapter < Adapters.Count && deviceType == DeviceType.Hardware
                && Array.IndexOf(depthFormats, depthFormat) >= 0 && Array.IndexOf(multiSampleTypes, multiSampleType) >= 0
                && !(depthFormat == DepthFormat.D32 && multiSampleType != MultiSampleType.None);
            qualityLevels = supported ? 1 : 0;
            return supported;
        }
    }
}
