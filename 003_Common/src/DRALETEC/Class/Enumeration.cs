using System;
using System.Collections;
using Microsoft.DirectX.Direct3D;

namespace Common
{
    /// <summary>
    /// Everything a device is created from: adapter, device type, desktop format, behaviour flags
    /// and presentation parameters.
    /// </summary>
    public class DeviceSettings
    {
        public uint AdapterOrdinal;
        public DeviceType DeviceType = DeviceType.Hardware;
        public Format AdapterFormat = Format.Unknown;
        public CreateFlags BehaviorFlags;
        public PresentParameters presentParams = new PresentParameters();

        /// <summary>A copy whose presentParams are its own, so changing one copy leaves the other as it was.</summary>
        public DeviceSettings Clone()
        {
            DeviceSettings copy = (DeviceSettings)MemberwiseClone();
            copy.presentParams = presentParams == null ? null : presentParams.Clone();
            return copy;
        }
    }

    /// <summary>One adapter that has at least one usable device: its modes and devices.</summary>
    public class EnumAdapterInformation
    {
        public uint AdapterOrdinal;
        /// <summary>The adapter's description, with its number added when another adapter has the same one.</summary>
        public string UniqueDescription;
        /// <summary>DisplayMode values in the adapter formats the enumeration asked for.</summary>
        public ArrayList displayModeList = new ArrayList();
        /// <summary>EnumDeviceInformation values, one per device type with at least one settings combo.</summary>
        public ArrayList deviceInfoList = new ArrayList();
    }

    /// <summary>One device type on one adapter: its capabilities and settings combos.</summary>
    public class EnumDeviceInformation
    {
        public uint AdapterOrdinal;
        public DeviceType DeviceType;
        public Caps Caps;
        /// <summary>EnumDeviceSettingsCombo values.</summary>
        public ArrayList deviceSettingsList = new ArrayList();
    }

    /// <summary>
    /// One usable combination of adapter, device type, adapter format, back buffer format and
    /// windowed flag, with what may go with it.
    /// </summary>
    public class EnumDeviceSettingsCombo
    {
        public uint AdapterOrdinal;
        public DeviceType DeviceType;
        public Format AdapterFormat;
        public Format BackBufferFormat;
        public bool IsWindowed;
        /// <summary>Depth-stencil formats as boxed Format values (D16, D24S8...): cast to DepthFormat where one is needed.</summary>
        public ArrayList depthStencilFormatList = new ArrayList();
        /// <summary>Boxed MultiSampleType values.</summary>
        public ArrayList multiSampleTypeList = new ArrayList();
        /// <summary>Boxed int values: entry i is the number of quality levels of multiSampleTypeList[i].</summary>
        public ArrayList multiSampleQualityList = new ArrayList();
        /// <summary>EnumDepthStencilMultisampleConflict values: pairs that cannot be used together.</summary>
        public ArrayList depthStencilConflictList = new ArrayList();
        /// <summary>Boxed PresentInterval values.</summary>
        public ArrayList presentIntervalList = new ArrayList();
    }

    /// <summary>A depth-stencil format that cannot be multisampled with the given type.</summary>
    public class EnumDepthStencilMultisampleConflict
    {
        public DepthFormat DepthStencilFormat;
        public MultiSampleType MultisampleType;
    }

    /// <summary>
    /// Lists the adapters, display modes, device types and settings combos that Direct3D's Manager
    /// reports as usable. The lists are built on first use, or again by Enumerate.
    /// </summary>
    public static class Enumeration
    {
        // What the enumeration asks the Manager about; the answers decide what is listed.
        static readonly Format[] adapterFormatCandidates = { Format.X8R8G8B8, Format.X1R5G5B5, Format.R5G6B5, Format.A2R10G10B10 };
        static readonly Format[] backBufferFormatCandidates = { Format.A8R8G8B8, Format.X8R8G8B8, Format.A2R10G10B10, Format.R5G6B5, Format.A1R5G5B5, Format.X1R5G5B5 };
        static readonly DeviceType[] deviceTypeCandidates = { DeviceType.Hardware, DeviceType.Software, DeviceType.Reference };
        static readonly DepthFormat[] depthStencilCandidates = { DepthFormat.D16, DepthFormat.D15S1, DepthFormat.D24X8, DepthFormat.D24S8, DepthFormat.D24X4S4, DepthFormat.D32 };
        static readonly PresentInterval[] presentIntervalCandidates = { PresentInterval.Immediate, PresentInterval.One, PresentInterval.Two, PresentInterval.Three, PresentInterval.Four };

        static readonly object sync = new object();
        static ArrayList adapterInformationList;
        static bool softwareVertexProcessing, hardwareVertexProcessing, pureHardwareVertexProcessing, mixedVertexProcessing;

        /// <summary>EnumAdapterInformation values, one per adapter that has a usable device.</summary>
        public static ArrayList AdapterInformationList
        {
            get { EnsureEnumerated(); return adapterInformationList; }
        }

        public static bool IsSoftwareVertexProcessingPossible { get { EnsureEnumerated(); return softwareVertexProcessing; } }
        public static bool IsHardwareVertexProcessingPossible { get { EnsureEnumerated(); return hardwareVertexProcessing; } }
        public static bool IsPureHardwareVertexProcessingPossible { get { EnsureEnumerated(); return pureHardwareVertexProcessing; } }
        public static bool IsMixedVertexProcessingPossible { get { EnsureEnumerated(); return mixedVertexProcessing; } }

        static void EnsureEnumerated()
        {
            lock (sync)
            {
                if (adapterInformationList == null)
                    Enumerate(null);
            }
        }

        /// <summary>
        /// (Re)builds the lists. isDeviceAcceptable(caps, adapterFormat, backBufferFormat, windowed),
        /// when given, can turn down a combination the Manager accepts.
        /// </summary>
        public static void Enumerate(Func<Caps, Format, Format, bool, bool> isDeviceAcceptable)
        {
            lock (sync)
            {
                ArrayList adapters = new ArrayList();
                bool software = false, hardware = false, pure = false;

                for (int ordinal = 0; ordinal < Manager.Adapters.Count; ordinal++)
                {
                    AdapterInformation adapter = Manager.Adapters[ordinal];
                    EnumAdapterInformation adapterInfo = new EnumAdapterInformation();
                    adapterInfo.AdapterOrdinal = (uint)ordinal;
                    adapterInfo.UniqueDescription = adapter.Information.Description;

                    // The adapter formats are those the adapter has display modes in.
                    ArrayList adapterFormats = new ArrayList();
                    foreach (Format format in adapterFormatCandidates)
                    {
                        foreach (DisplayMode mode in adapter.SupportedDisplayModes[format])
                        {
                            adapterInfo.displayModeList.Add(mode);
                            if (!adapterFormats.Contains(mode.Format))
                                adapterFormats.Add(mode.Format);
                        }
                    }
                    Format desktopFormat = adapter.CurrentDisplayMode.Format;
                    if (!adapterFormats.Contains(desktopFormat))
                        adapterFormats.Add(desktopFormat);

                    foreach (DeviceType deviceType in deviceTypeCandidates)
                    {
                        EnumDeviceInformation deviceInfo = new EnumDeviceInformation();
                        deviceInfo.AdapterOrdinal = adapterInfo.AdapterOrdinal;
                        deviceInfo.DeviceType = deviceType;
                        deviceInfo.Caps = Manager.GetDeviceCaps(ordinal, deviceType);
                        EnumerateSettingsCombos(deviceInfo, adapterFormats, isDeviceAcceptable);
                        if (deviceInfo.deviceSettingsList.Count == 0)
                            continue;

                        adapterInfo.deviceInfoList.Add(deviceInfo);
                        software = true;
                        if (deviceInfo.Caps.DeviceCaps.SupportsHardwareTransformAndLight)
                        {
                            hardware = true;
                            if (deviceInfo.Caps.DeviceCaps.SupportsPureDevice)
                                pure = true;
                        }
                    }

                    if (adapterInfo.deviceInfoList.Count > 0)
                        adapters.Add(adapterInfo);
                }

                // Adapters with the same description are told apart by their number.
                Hashtable descriptionCount = new Hashtable();
                foreach (EnumAdapterInformation adapterInfo in adapters)
                    descriptionCount[adapterInfo.UniqueDescription] = descriptionCount.ContainsKey(adapterInfo.UniqueDescription) ? (int)descriptionCount[adapterInfo.UniqueDescription] + 1 : 1;
                foreach (EnumAdapterInformation adapterInfo in adapters)
                    if ((int)descriptionCount[adapterInfo.UniqueDescription] > 1)
                        adapterInfo.UniqueDescription += " (#" + adapterInfo.AdapterOrdinal + ")";

                adapterInformationList = adapters;
                softwareVertexProcessing = software;
                hardwareVertexProcessing = hardware;
                pureHardwareVertexProcessing = pure;
                mixedVertexProcessing = hardware;
            }
        }

        static void EnumerateSettingsCombos(EnumDeviceInformation deviceInfo, ArrayList adapterFormats, Func<Caps, Format, Format, bool, bool> isDeviceAcceptable)
        {
            int ordinal = (int)deviceInfo.AdapterOrdinal;
            foreach (Format adapterFormat in adapterFormats)
            {
                foreach (Format backBufferFormat in backBufferFormatCandidates)
                {
                    foreach (bool windowed in new[] { false, true })
                    {
                        if (!Manager.CheckDeviceType(ordinal, deviceInfo.DeviceType, adapterFormat, backBufferFormat, windowed))
                            continue;
                        if (isDeviceAcceptable != null && !isDeviceAcceptable(deviceInfo.Caps, adapterFormat, backBufferFormat, windowed))
                            continue;

                        EnumDeviceSettingsCombo combo = new EnumDeviceSettingsCombo();
                        combo.AdapterOrdinal = deviceInfo.AdapterOrdinal;
                        combo.DeviceType = deviceInfo.DeviceType;
                        combo.AdapterFormat = adapterFormat;
                        combo.BackBufferFormat = backBufferFormat;
                        combo.IsWindowed = windowed;

                        foreach (DepthFormat depth in depthStencilCandidates)
                        {
                            if (Manager.CheckDeviceFormat(ordinal, combo.DeviceType, adapterFormat, Usage.DepthStencil, ResourceType.Surface, depth)
                                && Manager.CheckDepthStencilMatch(ordinal, combo.DeviceType, adapterFormat, backBufferFormat, depth))
                                combo.depthStencilFormatList.Add((Format)depth);
                        }

                        foreach (MultiSampleType type in (MultiSampleType[])Enum.GetValues(typeof(MultiSampleType)))
                        {
                            int qualityLevels;
                            if (Manager.CheckDeviceMultiSampleType(ordinal, combo.DeviceType, backBufferFormat, windowed, type, out qualityLevels))
                            {
                                combo.multiSampleTypeList.Add(type);
                                combo.multiSampleQualityList.Add(qualityLevels);
                            }
                        }
                        if (combo.multiSampleTypeList.Count == 0)
                            continue;

                        foreach (Format depth in combo.depthStencilFormatList)
                        {
                            foreach (MultiSampleType type in combo.multiSampleTypeList)
                            {
                                int qualityLevels;
                                if (!Manager.CheckDeviceMultiSampleType(ordinal, combo.DeviceType, (DepthFormat)depth, windowed, type, out qualityLevels))
                                {
                                    EnumDepthStencilMultisampleConflict conflict = new EnumDepthStencilMultisampleConflict();
                                    conflict.DepthStencilFormat = (DepthFormat)depth;
                                    conflict.MultisampleType = type;
                                    combo.depthStencilConflictList.Add(conflict);
                                }
                            }
                        }

                        foreach (PresentInterval interval in presentIntervalCandidates)
                        {
                            // A window is presented at most once per refresh.
                            if (windowed && interval != PresentInterval.Immediate && interval != PresentInterval.One)
                                continue;
                            if (IsIntervalSupported(deviceInfo.Caps.PresentationIntervals, interval))
                                combo.presentIntervalList.Add(interval);
                        }

                        deviceInfo.deviceSettingsList.Add(combo);
                    }
                }
            }
        }

        static bool IsIntervalSupported(PresentIntervalCaps caps, PresentInterval interval)
        {
            switch (interval)
            {
                case PresentInterval.Immediate: return caps.SupportsIntervalImmediate;
                case PresentInterval.One: return caps.SupportsIntervalOne;
                case PresentInterval.Two: return caps.SupportsIntervalTwo;
                case PresentInterval.Three: return caps.SupportsIntervalThree;
                case PresentInterval.Four: return caps.SupportsIntervalFour;
                default: return false;
            }
        }

        /// <summary>The adapter with this number, or null if it has no usable device.</summary>
        public static EnumAdapterInformation GetAdapterInformation(uint adapterOrdinal)
        {
            foreach (EnumAdapterInformation adapterInfo in AdapterInformationList)
                if (adapterInfo.AdapterOrdinal == adapterOrdinal)
                    return adapterInfo;
            return null;
        }

        /// <summary>The device of this type on this adapter, or null if there is none.</summary>
        public static EnumDeviceInformation GetDeviceInfo(uint adapterOrdinal, DeviceType deviceType)
        {
            EnumAdapterInformation adapterInfo = GetAdapterInformation(adapterOrdinal);
            if (adapterInfo == null)
                return null;
            foreach (EnumDeviceInformation deviceInfo in adapterInfo.deviceInfoList)
                if (deviceInfo.DeviceType == deviceType)
                    return deviceInfo;
            return null;
        }

        /// <summary>The settings combo with exactly these values, or null if the device has none.</summary>
        public static EnumDeviceSettingsCombo GetDeviceSettingsCombo(uint adapterOrdinal, DeviceType deviceType, Format adapterFormat, Format backBufferFormat, bool windowed)
        {
            EnumDeviceInformation deviceInfo = GetDeviceInfo(adapterOrdinal, deviceType);
            if (deviceInfo == null)
                return null;
            foreach (EnumDeviceSettingsCombo combo in deviceInfo.deviceSettingsList)
                if (combo.AdapterFormat == adapterFormat && combo.BackBufferFormat == backBufferFormat && combo.IsWindowed == windowed)
                    return combo;
            return null;
        }
    }
}
