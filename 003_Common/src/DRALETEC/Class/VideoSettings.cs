/*
 * Keeps a working set of Direct3D device settings that callers can read and change one field at a
 * time, and rebuilds the device from it on request. The constructor fills GlobalSettings from the
 * framework's current settings. Each setter writes only to GlobalSettings, and nothing reaches the
 * device until Apply passes it to Engine.Framework.CreateDeviceFromSettings. The query methods
 * walk Enumeration's adapter, device and settings-combo lists and return comma-separated strings.
 * The Fill methods load the same choices into UI combo boxes found by dialog and control ID. Each
 * list is filtered by values chosen earlier, so set the adapter, device, windowed flag and formats
 * before listing multisample, vertex processing or depth-stencil choices.
 */
using System;
using System.Collections;
using Microsoft.DirectX.Direct3D;
using LEError;
using Common;
using Common.Class;
using Common.UI;


namespace DRALETEC.Class
{
    /// <summary>
    /// Setting names returned by the Get methods match the strings the Set methods compare against,
    /// so a script can list the choices, pick one and pass it back.
    /// </summary>
    public class VideoSettings : ScriptedClass
    {
        /// <summary>
        /// This is the pending configuration that every getter, setter and Fill method reads or
        /// writes, and that Apply hands to the framework.
        /// </summary>
        public DeviceSettings GlobalSettings;

        //--------------------------------------------------
        public VideoSettings()
        {
            // GlobalSettings starts from whatever Clone returns for the framework's active
            // settings. From then on the class changes only its own field until Apply is called.
            GlobalSettings = Engine.Framework.DeviceSettings.Clone();
        }
        //--------------------------------------------------
        public bool GetIsWindowed()
        {
            // This reads the framework's live state, not GlobalSettings, so it can differ from
            // presentParams.Windowed after a mode change that has not been applied yet.
            return Engine.Framework.IsWindowed();
        }
        //--------------------------------------------------
        public void ToggleFUllscreenWindowed(bool windowed)
        {
            // The mode switch runs first so the adapter format and back buffer size are adjusted
            // for the new mode before Apply rebuilds the device.
            OnWindowedFullscreenChanged(windowed);

            // Apply takes effect at once here. Other setters wait until a caller invokes Apply.
            Apply();
        }
        //--------------------------------------------------
        public void Apply()
        {
            // In windowed mode the back buffer follows the window's client area, overriding any
            // resolution set earlier. For example, a 1024x768 client area yields a 1024x768 back
            // buffer even after SetResolution(800, 600).
            if (GlobalSettings.presentParams.Windowed)
            {
                // Direct3D requires a zero full-screen refresh rate for windowed presentation, so
                // any chosen rate is discarded here.
                GlobalSettings.presentParams.FullScreenRefreshRateInHz = 0;
                GlobalSettings.presentParams.BackBufferWidth = Engine.Framework.Window.ClientRectangle.Width;
                GlobalSettings.presentParams.BackBufferHeight = Engine.Framework.Window.ClientRectangle.Height;
            }

            if (GlobalSettings.presentParams.MultiSample != MultiSampleType.None)
            {
                // When using multisampling, the back buffer cannot be lockable
                GlobalSettings.presentParams.PresentFlag &= ~PresentFlag.LockableBackBuffer;
            }

            // The device is created from the pending settings. Any failure comes from the
            // framework call, since nothing here validates the combination first.
            Engine.Framework.CreateDeviceFromSettings(GlobalSettings);

            // This runs after device creation so that the window and back buffer size checks see
            // the new device.
            Engine.Framework.HandlePossibleSizeChange();

            // Restore the mouse clipping

            if (!GlobalSettings.presentParams.Windowed)
                System.Windows.Forms.Cursor.Clip = Engine.Framework.State.FullScreenClientRectangle;
        }
        //--------------------------------------------------
        public void OnWindowedFullscreenChanged(bool _isWindowed)
        {
            // Only the windowed flag is set in the full-screen case. Format, size and refresh rate
            // stay as they were chosen.
            GlobalSettings.presentParams.Windowed = _isWindowed;

            if (GlobalSettings.presentParams.Windowed)
            {
                // Set windowed mode
                // Update the adapter format in case the user selected a 
                // full-screen device before and the desktop mode changed since then.
                // Since the full-screen mode may not be desktop format we need
                // to make it desktop format for windowed mode.
                DisplayMode adapterDesktop = Manager.Adapters[(int)GlobalSettings.AdapterOrdinal].CurrentDisplayMode;
                // Windowed rendering uses the desktop format, so the adapter format is reset to
                // the adapter's current display mode. That changes which combos later filters will
                // match.
                GlobalSettings.AdapterFormat = adapterDesktop.Format;

                // The desktop size and refresh rate are stored here. When this runs through
                // ToggleFUllscreenWindowed, Apply then replaces the size with the client area and
                // zeroes the rate.
                GlobalSettings.presentParams.BackBufferWidth = adapterDesktop.Width;
                GlobalSettings.presentParams.BackBufferHeight = adapterDesktop.Height;
                GlobalSettings.presentParams.FullScreenRefreshRateInHz = adapterDesktop.RefreshRate;
            }
        }
        //--------------------------------------------------
        private ComboBox getComboBox(int _dialogID, int _comboBoxID)
        {
            // The dialog ID is first converted to an index into Engine.UI.Dialog. The control is
            // then looked up by its own ID within that dialog.
            return Engine.UI.Dialog[Engine.UI.DialogIndexFromID(_dialogID)].GetComboBox(_comboBoxID);
        }
        //--------------------------------------------------
        private RadioButton getRadioButton(int _dialogID, int _radioButtonID)
        {
            // Radio buttons are found the same way as combo boxes. OnDeviceChanged and SetWindowed
            // use this to enable and check the mode buttons.
            return Engine.UI.Dialog[Engine.UI.DialogIndexFromID(_dialogID)].GetRadioButton(_radioButtonID);
        }        
        //--------------------------------------------------
        public int GetResolutionWidth()
        {
            // This returns the pending width, which may not match the active device until Apply
            // runs. In windowed mode Apply changes it to the client width.
            return GlobalSettings.presentParams.BackBufferWidth;
        }
        //--------------------------------------------------
        public int GetResolutionHeight()
        {
            return GlobalSettings.presentParams.BackBufferHeight;
        }
        //--------------------------------------------------
        public void SetRefreshRate(object _refreshRate)
        {
            // Convert.ToInt32 accepts boxed numbers or numeric strings from scripts. A null gives
            // 0 and a non-numeric string throws FormatException.
            GlobalSettings.presentParams.FullScreenRefreshRateInHz = Convert.ToInt32(_refreshRate);
        }
        //--------------------------------------------------
        private EnumDeviceInformation GetCurrentDeviceInfo()
        {
            // The lookup key is the pending adapter ordinal and device type, so the result follows
            // the last SetAdapter, SetDevice or OnDeviceChanged call.
            return Enumeration.GetDeviceInfo(
                    GlobalSettings.AdapterOrdinal,
                    GlobalSettings.DeviceType);
        }
        //--------------------------------------------------
        private EnumAdapterInformation GetCurrentAdapterInfo()
        {
            // This lookup depends only on the pending adapter ordinal.
            return Enumeration.GetAdapterInformation(
                GlobalSettings.AdapterOrdinal);
        }
        //--------------------------------------------------
        public string GetResolutions()
        {
            // Modes are listed only when they use the current adapter format and are at least 640
            // by 480, and they are written as "W x H". For example, 640x480, 800x600 and 320x240
            // in the matching format give "640 x 480,800 x 600".
            var resolutions = "";
            var format = GlobalSettings.AdapterFormat;
            int count = 0;

            EnumAdapterInformation adapterInfo = GetCurrentAdapterInfo();

            foreach (DisplayMode displayModes in adapterInfo.displayModeList)
            {
                if (displayModes.Format == format)
                {
                    if(displayModes.Width > 639 && displayModes.Height > 479)
                    {
                        // The count puts a comma only between entries, so no matches returns an
                        // empty string with no stray separator. The other list builders here use
                        // the same pattern.
                        if (count != 0)
                            resolutions += ",";
                        resolutions += (short)displayModes.Width + " x " + (short)displayModes.Height;
                        count++;
                    }
                }
            }
            return resolutions;
        }
        //--------------------------------------------------
        public string GetRefreshRates()
        {
            // Refresh rates are taken from modes matching both the current adapter format and the
            // pending back buffer size. For example, with an 800x600 back buffer and modes
            // 800x600@60 and 800x600@75, the result is "60,75".
            var refreshRates = "";
            var count = 0;

            // In windowed mode Apply sets these to the client area size, which may match no
            // display mode, and then the result is an empty string.
            var width = GlobalSettings.presentParams.BackBufferWidth;
            var height = GlobalSettings.presentParams.BackBufferHeight;

            EnumAdapterInformation adapterInfo = GetCurrentAdapterInfo();
            var format = GlobalSettings.AdapterFormat;

            foreach (DisplayMode displayModes in adapterInfo.displayModeList)
            {
                if (displayModes.Format == format && displayModes.Width == width && displayModes.Height == height)
                {
                    if (count != 0)
                        refreshRates += ",";
                    refreshRates += displayModes.RefreshRate;
                    count++;
                }
            }
            return refreshRates;
        }
        //--------------------------------------------------
        public int GetRefreshRate()
        {
            // After Apply in windowed mode this is 0, because Apply clears the rate for windowed
            // presentation.
            return GlobalSettings.presentParams.FullScreenRefreshRateInHz;
        }
        //--------------------------------------------------
        public string GetAdapters()
        {
            // Every enumerated adapter is listed by its UniqueDescription in list order. These are
            // the exact strings SetAdapter and GetAdapter use.
            string adapters = "";
            ArrayList adapterList = Enumeration.AdapterInformationList;
            int count = 0;
            for (int i = 0; i < adapterList.Count; i++)
            {
                EnumAdapterInformation adapterInfo = adapterList[i] as EnumAdapterInformation;
                if (count != 0)
                    adapters += ",";
                adapters += adapterInfo.UniqueDescription;
                count++;
            }
            return adapters;
        }
        //--------------------------------------------------
        public string GetAdapter()
        {
            // The adapter whose ordinal equals the pending one is found, and its description is
            // returned. An empty string means no enumerated adapter has that ordinal.
            ArrayList adapterList = Enumeration.AdapterInformationList;
            for (int i = 0; i < adapterList.Count; i++)
            {
                EnumAdapterInformation adapterInfo = adapterList[i] as EnumAdapterInformation;
                if (adapterInfo.AdapterOrdinal == GlobalSettings.AdapterOrdinal)
                    return adapterInfo.UniqueDescription;
            }
            return "";
        }
        //--------------------------------------------------
        public void SetAdapter(string _adapterName)
        {
            // The name must equal a UniqueDescription exactly, and the first match wins. An
            // unknown name leaves the ordinal unchanged.
            ArrayList adapterList = Enumeration.AdapterInformationList;
            for (int i = 0; i < adapterList.Count; i++)
            {
                var adapterInfo = adapterList[i] as EnumAdapterInformation;
                if (adapterInfo.UniqueDescription == _adapterName)
                {
                    // Only the ordinal changes. Device type and formats keep their values and are
                    // then looked up against the new adapter.
                    GlobalSettings.AdapterOrdinal = adapterInfo.AdapterOrdinal;
                    break;
                }
            }
        }
        //--------------------------------------------------
        public bool FillBackBuffer(int _dialogID, int _ID, bool isWindowed)
        {
            // The combo is cleared first, so it only ever shows choices for the current filter.
            ComboBox combo = getComboBox(_dialogID, _ID);
            combo.Clear();

            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();
            bool found = false;

            // A combo is used when it matches the requested windowed flag and the pending adapter
            // format.
            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                /////////////////////////////////////////////////
                if (settingsCombo.IsWindowed == isWindowed &&
                    settingsCombo.AdapterFormat == GlobalSettings.AdapterFormat)
                {
                    found = true;
                    // Several combos can share a back buffer format, for example with different
                    // windowed or depth settings, so each format is added only once by its display
                    // text.
                    if (!combo.ContainsItem(settingsCombo.BackBufferFormat.ToString()))
                        combo.AddItem(settingsCombo.BackBufferFormat.ToString(),
                            settingsCombo.BackBufferFormat);
                }
                /////////////////////////////////////////////////
            }

            // The pending back buffer format is selected by its data value rather than its text.
            combo.SetSelectedByData(GlobalSettings.presentParams.BackBufferFormat);

            // The return value is false when the device has no settings combo for this mode and
            // adapter format, and then the combo is left empty.
            return found;
        }
        //--------------------------------------------------
        public string GetBackBuffers(bool isWindowed)
        {
            // This uses the same filter as FillBackBuffer but does not drop repeats, so a format
            // appears once for each matching combo.
            var backbuffers = "";
            var count = 0;

            var deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                if (settingsCombo.IsWindowed == isWindowed &&
                    settingsCombo.AdapterFormat == GlobalSettings.AdapterFormat)
                {
                    if (count != 0)
                        backbuffers += ",";
                    backbuffers += settingsCombo.BackBufferFormat.ToString();
                    count++;
                }
            }
            return backbuffers;
        }
        //--------------------------------------------------
        public void SetBackBuffer(string _backBufferFormat)
        {
            // The name is checked against every combo of the current device, whatever its windowed
            // flag or adapter format. The first match is stored, and an unknown name changes
            // nothing.
            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                if(_backBufferFormat == settingsCombo.BackBufferFormat.ToString())
                {
                    GlobalSettings.presentParams.BackBufferFormat = settingsCombo.BackBufferFormat;
                    break;
                }
            }
        }
        //--------------------------------------------------
        public string GetBackBuffer()
        {
            // The enum name returned here is the form SetBackBuffer compares against.
            return GlobalSettings.presentParams.BackBufferFormat.ToString();
        }
        //--------------------------------------------------
        public string GetAdapterFormats(bool _isWindowed)
        {
            // Windowed mode offers only the pending adapter format, which
            // OnWindowedFullscreenChanged keeps at the desktop format.
            var deviceInfo = GetCurrentDeviceInfo();
            var formats = "";
            var count = 0;

            if (_isWindowed)
            {
                formats = GlobalSettings.AdapterFormat.ToString();
            }
            else
            {
                // For full screen, the adapter format of every combo is appended, windowed combos
                // included and repeats kept.
                foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
                {
                    /////////////////////////////////////////////////
                    if (count != 0)
                        formats += ",";
                    formats += settingsCombo.AdapterFormat.ToString();
                    count++;
                    /////////////////////////////////////////////////
                }
            }
            return formats;
        }
        //--------------------------------------------------
        public string GetAdaptherFormat()
        {
            return GlobalSettings.AdapterFormat.ToString();
        }
        //--------------------------------------------------
        public void SetAdaptherFormat(string _adpterFormat)
        {
            // The first combo of the current device whose adapter format name equals the argument
            // provides the value. An unknown name leaves AdapterFormat unchanged.
            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                if (_adpterFormat == settingsCombo.AdapterFormat.ToString())
                {
                    GlobalSettings.AdapterFormat = settingsCombo.AdapterFormat;
                    break;
                }
            }
        }
        //--------------------------------------------------
        public void FillAdaptherFormat(int _dialogID, int _comboBoxID, bool _isWindowed)
        {
            // This uses the same rules as GetAdapterFormats, but entries are kept unique by text
            // and the pending format is selected afterwards.
            var combo = getComboBox(_dialogID, _comboBoxID);
            combo.Clear();

            var deviceInfo = GetCurrentDeviceInfo();

            if (_isWindowed)
            {
                if (!combo.ContainsItem(GlobalSettings.AdapterFormat.ToString()))
                    combo.AddItem(GlobalSettings.AdapterFormat.ToString(),
                        GlobalSettings.AdapterFormat);
            }
            else
            {
                foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
                {
                    /////////////////////////////////////////////////
                    if (!combo.ContainsItem(settingsCombo.AdapterFormat.ToString()))
                        combo.AddItem(settingsCombo.AdapterFormat.ToString(),
                            settingsCombo.AdapterFormat);
                    /////////////////////////////////////////////////
                }
            }

            combo.SetSelectedByData(GlobalSettings.AdapterFormat);
        }
        //--------------------------------------------------
        public void OnDeviceChanged(
             int _dialogID,
             int _displayDevice,
             int _win,
             int _full
            )
        {
            // The device type comes from the combo's selected item data, which must be a
            // DeviceType for the cast to succeed.
            ComboBox combo = getComboBox(_dialogID, _displayDevice);

            GlobalSettings.DeviceType = (DeviceType)combo.GetSelectedData();
            var foundFullscreen = false;
            var foundWindowed = false;

            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            // All combos of the newly selected device are scanned to learn which presentation
            // modes it supports at all.
            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                if (settingsCombo.IsWindowed)
                    foundWindowed = true;
                else
                    foundFullscreen = true;
            }

            // Each mode button is enabled only if the device has at least one combo for that mode.
            getRadioButton(_dialogID, _win).Enabled = foundWindowed;
            getRadioButton(_dialogID, _full).Enabled = foundFullscreen;

            // A windowed setup stays windowed only if the new device supports it, and otherwise
            // switches to full screen. A full-screen setup always stays full screen. For example,
            // if windowed is pending and the device has only full-screen combos, the full-screen
            // radio is checked.
            SetWindowed(GlobalSettings.presentParams.Windowed ? foundWindowed : false, _dialogID, _win, _full);
            // The same decision is applied to GlobalSettings, which resets the adapter format and
            // size to the desktop mode when the result is windowed.
            OnWindowedFullscreenChanged(GlobalSettings.presentParams.Windowed ? foundWindowed : false);
        }
        //--------------------------------------------------
        public string GetDevices()
        {
            // The type names of every device on the pending adapter are listed, in the strings
            // SetDevice compares against.
            string devices = "";
            int count = 0;

            EnumAdapterInformation adapterInfo = GetCurrentAdapterInfo();

            foreach (EnumDeviceInformation deviceInfo in adapterInfo.deviceInfoList)
            {
                if (count != 0)
                    devices += ",";
                devices += deviceInfo.DeviceType.ToString();
                count++;
            }
            return devices;
        }
        //--------------------------------------------------
        public bool GetDeviceCanWindow()
        {
            // This returns true at the first windowed combo, and false when the device has no
            // combos or only full-screen ones.
            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                if (settingsCombo.IsWindowed)
                    return true;
            }
            return false;
        }
        //--------------------------------------------------
        public bool GetDeviceCanFullscreen()
        {
            // This returns true at the first full-screen combo, and false when every combo is
            // windowed or there are none.
            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo settingsCombo in deviceInfo.deviceSettingsList)
            {
                if (!settingsCombo.IsWindowed)
                    return true;
            }
            return false;
        }
        //--------------------------------------------------
        public string GetDevice()
        {
            return GlobalSettings.DeviceType.ToString();
        }
        //--------------------------------------------------
        public void SetDevice(string _device)
        {
            // Exceptions from the enumeration lookup are reported through Error.RalreniaError with
            // the original exception instead of reaching the caller.
            try
            {
                EnumAdapterInformation adapterInfo = GetCurrentAdapterInfo();

                foreach (EnumDeviceInformation deviceInfo in adapterInfo.deviceInfoList)
                {
                    // The first device on the pending adapter whose type name matches wins. An
                    // unknown name leaves DeviceType unchanged.
                    if (deviceInfo.DeviceType.ToString() == _device)
                    {
                        GlobalSettings.DeviceType = deviceInfo.DeviceType;
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                Error.RalreniaError("Unknown error occurred when setting the video device.",ex, true, "Set Device Error",false);
            }
        }
        //--------------------------------------------------
        public void FillMultiSampleQuality(int _dialogID, int _ID)
        {
            var multiSampleQualityComboBox = getComboBox(_dialogID, _ID);

            var multiSampleType = GlobalSettings.presentParams.MultiSample;

            // Find the multisample quality for the current multisample type
            var settingsCombo = GetCurrentDeviceSettingsCombo();

            // This stays 0 when the pending multisample type is not in the combo's list, and then
            // the quality combo is left empty.
            var maxQuality = 0;

            // The type and quality lists are read as parallel lists, so the quality at index i
            // belongs to the type at index i.
            for (var i = 0; i < settingsCombo.multiSampleTypeList.Count; ++i)
            {
                var msType = (MultiSampleType)settingsCombo.multiSampleTypeList[i];
                if (msType == multiSampleType)
                    maxQuality = (int)settingsCombo.multiSampleQualityList[i];
            }

            multiSampleQualityComboBox.Clear();

            // The stored value is used as a count of quality levels. For example, a value of 3
            // offers the choices 0, 1 and 2.
            for (var i = 0; i < maxQuality; ++i)
            {
                if (!multiSampleQualityComboBox.ContainsItem(i.ToString()))
			    {
                    multiSampleQualityComboBox.AddItem(i.ToString(), i);
			    }
            }
            multiSampleQualityComboBox.SetSelectedByData(GlobalSettings.presentParams.MultiSampleQuality);
        }
        //--------------------------------------------------
        public int GetMultiSampleQuality()
        {
            return GlobalSettings.presentParams.MultiSampleQuality;
        }

        //--------------------------------------------------
        public void SetMultiSampleQuality(int _multiSampleQuality)
        {
            // The value is stored as given. Keeping it below the count reported by
            // GetMultiSampleMaxQuality is left to the caller.
            GlobalSettings.presentParams.MultiSampleQuality = _multiSampleQuality;
        }
        //--------------------------------------------------
        public int GetMultiSampleMaxQuality()
        {
            // This returns the same stored value that FillMultiSampleQuality uses as its count, so
            // the highest valid quality is one less. For example, 4 means qualities 0 to 3. It
            // returns -1 when the pending type is not listed.
            var multiSampleType = GlobalSettings.presentParams.MultiSample;

            // Find the multisample quality for the current multisample type
            var settingsCombo = GetCurrentDeviceSettingsCombo();

            for (var i = 0; i < settingsCombo.multiSampleTypeList.Count; ++i)
            {
                var msType = (MultiSampleType)settingsCombo.multiSampleTypeList[i];
                if (msType == multiSampleType)
                    return (int)settingsCombo.multiSampleQualityList[i];
            }

            return -1;
        }
        //--------------------------------------------------
        public void FillPresent(int _dialogID, int _ID)
        {
            // Present intervals are collected only from combos matching the pending windowed flag,
            // adapter format and back buffer format.
            ComboBox presentIntervalCombo = getComboBox(_dialogID, _ID);
            presentIntervalCombo.Clear();

            Format monitor = GlobalSettings.AdapterFormat;
            Format backBuffer = GlobalSettings.presentParams.BackBufferFormat;

            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo deviceCombo in deviceInfo.deviceSettingsList)
            {
                if (deviceCombo.IsWindowed == GlobalSettings.presentParams.Windowed &&
                    deviceCombo.AdapterFormat == monitor && deviceCombo.BackBufferFormat == backBuffer)
                {
                    foreach (PresentInterval presentInterval in deviceCombo.presentIntervalList)
                    {

                        // Matching combos can list the same interval, so entries are kept unique
                        // by text.
                        if (!presentIntervalCombo.ContainsItem(presentInterval.ToString()))
                            presentIntervalCombo.AddItem(presentInterval.ToString(), presentInterval);

                    }
                    // The selection runs once per matching combo, and each time it uses the same
                    // pending interval.
                    presentIntervalCombo.SetSelectedByData(GlobalSettings.presentParams.PresentationInterval);
                }
            }
        }
        //--------------------------------------------------
        public void FillVertex(int _dialogID, int _ID)
        {
            //----------------------------------------------
            ComboBox vertexCombo = getComboBox(_dialogID, _ID);
            // The combo is cleared before filling, so a filter with no match leaves it empty with
            // nothing selected.
            vertexCombo.Clear();
            //----------------------------------------------
            Format monitorFormat = GlobalSettings.AdapterFormat;
            Format backFormat = GlobalSettings.presentParams.BackBufferFormat;
            //----------------------------------------------
            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();
            //----------------------------------------------
            bool vsSoftware = Enumeration.IsSoftwareVertexProcessingPossible;
            // These four flags come from Enumeration as a whole, not from each combo. As a result,
            // every matching combo offers the same options, and AddVertexProcessing drops the
            // repeats.
            bool vsHardware = Enumeration.IsHardwareVertexProcessingPossible;
            bool vsPureHardware = Enumeration.IsPureHardwareVertexProcessingPossible;
            bool vsMixed = Enumeration.IsMixedVertexProcessingPossible;
            //----------------------------------------------
            foreach (EnumDeviceSettingsCombo deviceSettingsCombo in deviceInfo.deviceSettingsList)
            {
                /////////////////////////////////////////////////
                if (deviceSettingsCombo.IsWindowed == GlobalSettings.presentParams.Windowed &&
                    deviceSettingsCombo.AdapterFormat == monitorFormat && deviceSettingsCombo.BackBufferFormat == backFormat)
                {
                    if (vsPureHardware)
                        AddVertexProcessing(CreateFlags.PureDevice, vertexCombo);
                    if (vsHardware)
                        AddVertexProcessing(CreateFlags.HardwareVertexProcessing, vertexCombo);
                    if (vsSoftware)
                        AddVertexProcessing(CreateFlags.SoftwareVertexProcessing, vertexCombo);
                    if (vsMixed)
                        AddVertexProcessing(CreateFlags.MixedVertexProcessing, vertexCombo);

                    // The selection priority is pure, then hardware, then software, then mixed.
                    // Pure is checked first because a Direct3D pure device is also created with
                    // hardware vertex processing.
                    BehaviorFlags behaviorFlags = new BehaviorFlags(
                        GlobalSettings.BehaviorFlags);

                    if (behaviorFlags.PureDevice)
                    {
                        vertexCombo.SetSelectedByData(
                            CreateFlags.PureDevice);
                    }
                    else if (behaviorFlags.HardwareVertexProcessing)
                    {
                        vertexCombo.SetSelectedByData(CreateFlags.HardwareVertexProcessing);
                    }
                    else if (behaviorFlags.SoftwareVertexProcessing)
                    {
                        vertexCombo.SetSelectedByData(
                            CreateFlags.SoftwareVertexProcessing);
                    }
                    else if (behaviorFlags.MixedVertexProcessing)
                    {
                        vertexCombo.SetSelectedByData(
                            CreateFlags.MixedVertexProcessing);
                    }
                }
                /////////////////////////////////////////////////
            }
        }
        //--------------------------------------------------
        public string GetVertexs()
        {
            // The same filter and flags as FillVertex are used, but the names here are CreateFlags
            // enum names rather than the combo's display texts.
            Format monitorFormat = GlobalSettings.AdapterFormat;
            Format backFormat = GlobalSettings.presentParams.BackBufferFormat;

            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            bool vsSoftware = Enumeration.IsSoftwareVertexProcessingPossible;
            bool vsHardware = Enumeration.IsHardwareVertexProcessingPossible;
            bool vsPureHardware = Enumeration.IsPureHardwareVertexProcessingPossible;
            bool vsMixed = Enumeration.IsMixedVertexProcessingPossible;
            var vertexes = "";

            foreach (EnumDeviceSettingsCombo deviceSettingsCombo in deviceInfo.deviceSettingsList)
            {
                /////////////////////////////////////////////////
                if (deviceSettingsCombo.IsWindowed == GlobalSettings.presentParams.Windowed &&
                    deviceSettingsCombo.AdapterFormat == monitorFormat && deviceSettingsCombo.BackBufferFormat == backFormat)
                {
                    // Each matching combo adds its flag names, all separated by commas.
                        if (vsPureHardware)
                            vertexes += "," + (CreateFlags.PureDevice).ToString();
                        // Nothing removes repeats, so two matching combos with hardware and
                        // software support give
                        // "HardwareVertexProcessing,SoftwareVertexProcessing,HardwareVertexProcessing,SoftwareVertexProcessing".
                        if (vsHardware)
                            vertexes += "," + (CreateFlags.HardwareVertexProcessing).ToString();
                        if (vsSoftware)
                            vertexes += "," + (CreateFlags.SoftwareVertexProcessing).ToString();
                        if (vsMixed)
                            vertexes += "," + (CreateFlags.MixedVertexProcessing).ToString();
                }
                /////////////////////////////////////////////////
            }
            // Every name is added with a leading comma, so trimming the front removes only the
            // first separator. No matching combo yields an empty string.
            return vertexes.TrimStart(',');
        }
        //--------------------------------------------------
        private void AddVertexProcessing(CreateFlags flags, ComboBox vertexCombo)
        {
            string s;

            // Each supported flag is turned into a readable label for the combo, with the flag
            // itself stored as the item's data.
            switch (flags)
            {
                case CreateFlags.PureDevice:
                    s = "Pure hardware vertex processing";
                    break;

                case CreateFlags.HardwareVertexProcessing:
                    s = "Hardware vertex processing";
                    break;

                case CreateFlags.SoftwareVertexProcessing:
                    s = "Software vertex processing";
                    break;

                case CreateFlags.MixedVertexProcessing:
                    s = "Mixed vertex processing";
                    break;

                default:
                    s = "Unknown vertex processing type";
                    break;
            }

            // Entries are kept unique by label, so repeated calls for the same flag from several
            // matching combos add it only once.
            if (!vertexCombo.ContainsItem(s))
            {
                vertexCombo.AddItem(s, flags);
            }
        }
        //--------------------------------------------------
        public void FillMultiSampleType(int _dialogID, int _ID)
        {
            // The pending depth-stencil format is read as a DepthFormat so it can be compared with
            // the conflict entries.
            ComboBox combo = getComboBox(_dialogID, _ID);
            //----------------------------------------------
            DepthFormat depthStencilFormat = (DepthFormat)(GlobalSettings.presentParams.
                        AutoDepthStencilFormat);

            // Only the single combo matching all five pending fields is used, not every combo of
            // the device.
            EnumDeviceSettingsCombo settingsCombo = GetCurrentDeviceSettingsCombo();

            combo.Clear();
            //----------------------------------------------
            foreach (MultiSampleType msType in settingsCombo.multiSampleTypeList)
            {
                bool foundConflict = false;

                // A multisample type is offered only if no conflict entry pairs it with the
                // pending depth-stencil format.
                foreach (EnumDepthStencilMultisampleConflict depthMSConflict in settingsCombo.depthStencilConflictList)
                {
                    if (depthMSConflict.DepthStencilFormat == depthStencilFormat &&
                     depthMSConflict.MultisampleType == msType)
                    {
                        foundConflict = true;
                        break;
                    }
                }
                if (!foundConflict && !combo.ContainsItem(msType.ToString()))
                    combo.AddItem(msType.ToString(), msType);
            }
            //----------------------------------------------
            combo.SetSelectedByData(GlobalSettings.presentParams.MultiSample);
        }
        //--------------------------------------------------
        public string GetMultiSampleTypes()
        {
            // This applies the same conflict filter as FillMultiSampleType and returns the type
            // names that SetMultiSampleType accepts.
            DepthFormat depthStencilFormat = (DepthFormat)GlobalSettings.presentParams.AutoDepthStencilFormat;
            var settingsCombo = GetCurrentDeviceSettingsCombo();

            var multiSamples = "";
            var count = 0;

            foreach (MultiSampleType msType in settingsCombo.multiSampleTypeList)
            {
                var foundConflict = false;

                foreach (EnumDepthStencilMultisampleConflict depthMSConflict in settingsCombo.depthStencilConflictList)
                {
                    if (depthMSConflict.DepthStencilFormat == depthStencilFormat &&
                     depthMSConflict.MultisampleType == msType)
                    {
                        foundConflict = true;
                        break;
                    }
                }
                if (!foundConflict)
                {
                    if (count != 0)
                        multiSamples += ",";
                    multiSamples += msType.ToString();
                    count++;
                }
            }

            return multiSamples;
        }
        //--------------------------------------------------
        public void SetMultiSampleType(string _multiSampleType)
        {
            // Only a type that is both listed and free of conflict with the pending depth-stencil
            // format can be stored. Any other name leaves MultiSample unchanged.
            DepthFormat depthStencilFormat = (DepthFormat)GlobalSettings.presentParams.AutoDepthStencilFormat;

            var settingsCombo = GetCurrentDeviceSettingsCombo();

            foreach (MultiSampleType msType in settingsCombo.multiSampleTypeList)
            {
                bool foundConflict = false;

                foreach (EnumDepthStencilMultisampleConflict depthMSConflict in settingsCombo.depthStencilConflictList)
                {
                    if (depthMSConflict.DepthStencilFormat == depthStencilFormat &&
                     depthMSConflict.MultisampleType == msType)
                    {
                        foundConflict = true;
                        break;
                    }
                }
                if (!foundConflict)
                {
                    if (_multiSampleType == msType.ToString())
                    {
                        GlobalSettings.presentParams.MultiSample = msType;
                        break;
                    }
                }
            }
        }
        //--------------------------------------------------
        public string GetMultiSampleType()
        {
            return GlobalSettings.presentParams.MultiSample.ToString();
        }
        //--------------------------------------------------
        private EnumDeviceSettingsCombo GetCurrentDeviceSettingsCombo()
        {
            // The combo is keyed by all five pending values, so changing the adapter, device,
            // either format or the windowed flag selects a different combo.
            return Enumeration.GetDeviceSettingsCombo(GlobalSettings.AdapterOrdinal,
                    GlobalSettings.DeviceType, GlobalSettings.AdapterFormat,
                    GlobalSettings.presentParams.BackBufferFormat,
                    GlobalSettings.presentParams.Windowed);
        }
        //--------------------------------------------------
        public string GetDepthStencils()
        {
            // This lists depth-stencil formats from combos matching the pending windowed flag,
            // adapter format and back buffer format.
            Format monitorFormat = GlobalSettings.AdapterFormat;
            Format backFormat = GlobalSettings.presentParams.BackBufferFormat;

            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            var depths = "";
            var count = 0;

            foreach (EnumDeviceSettingsCombo deviceSettingsCombo in deviceInfo.deviceSettingsList)
            {
                /////////////////////////////////////////////////
                if (deviceSettingsCombo.IsWindowed == GlobalSettings.presentParams.Windowed &&
                    deviceSettingsCombo.AdapterFormat == monitorFormat &&
                    deviceSettingsCombo.BackBufferFormat == backFormat)
                {
                    // When the automatic depth-stencil is off, each matching combo adds "(not
                    // used)" instead of its formats.
                    if (GlobalSettings.presentParams.EnableAutoDepthStencil)
                    {
                        foreach (Format depthStencilFormat in deviceSettingsCombo.depthStencilFormatList)
                        {
                            if (count != 0)
                                depths += ",";
                            depths += depthStencilFormat.ToString();
                            count++;
                        }
                    }
                    else
                    {
                        if (count != 0)
                            depths += ",";
                        depths += "(not used)";
                        count++;
                    }
                }
                /////////////////////////////////////////////////
            }
            return depths;
        }
        //--------------------------------------------------
        public string GetDepthStencil()
        {
            return GlobalSettings.presentParams.AutoDepthStencilFormat.ToString();
        }
        //--------------------------------------------------
        public void SetDepthStencil(string _depthStencil)
        {
            Format monitorFormat = GlobalSettings.AdapterFormat;
            Format backFormat = GlobalSettings.presentParams.BackBufferFormat;

            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();

            foreach (EnumDeviceSettingsCombo deviceCombo in deviceInfo.deviceSettingsList)
            {
                // Nothing is stored while the automatic depth-stencil is disabled. When it is
                // enabled, the pending format becomes the one whose name matches in a combo that
                // fits the current settings.
                if (deviceCombo.IsWindowed == GlobalSettings.presentParams.Windowed &&
                    deviceCombo.AdapterFormat == monitorFormat && deviceCombo.BackBufferFormat == backFormat &&
                    GlobalSettings.presentParams.EnableAutoDepthStencil)
                {
                    foreach (Format depthStencilFormat in deviceCombo.depthStencilFormatList)
                    {
                        if(_depthStencil == depthStencilFormat.ToString())
                        {
                            GlobalSettings.presentParams.AutoDepthStencilFormat = depthStencilFormat;
                        }
                    }
                }
            }
        }
        //--------------------------------------------------
        public void FillDepthStencil(int _dialogID, int _ID)
        {
            // The depth-stencil combo is cleared before filling, so a filter with no match leaves
            // it empty.
            ComboBox depthstencilCombo = getComboBox(_dialogID, _ID);
            depthstencilCombo.Clear();
            //----------------------------------------------
            Format monitorFormat = GlobalSettings.AdapterFormat;
            Format backFormat = GlobalSettings.presentParams.BackBufferFormat;
            //----------------------------------------------
            EnumDeviceInformation deviceInfo = GetCurrentDeviceInfo();
            //----------------------------------------------
            foreach (EnumDeviceSettingsCombo deviceSettingsCombo in deviceInfo.deviceSettingsList)
            {
                if (deviceSettingsCombo.IsWindowed == GlobalSettings.presentParams.Windowed &&
                    deviceSettingsCombo.AdapterFormat == monitorFormat &&
                    deviceSettingsCombo.BackBufferFormat == backFormat)
                {
                    // The combo is disabled when no automatic depth-stencil is used. It then holds
                    // only the "(not used)" placeholder, which carries null data.
                    depthstencilCombo.Enabled = GlobalSettings.presentParams.EnableAutoDepthStencil;

                    if (GlobalSettings.presentParams.EnableAutoDepthStencil)
                    {
                        foreach (Format depthStencilFormat in deviceSettingsCombo.depthStencilFormatList)
                        {
                            // Formats shared by several matching combos are added once each by
                            // text.
                            if (!depthstencilCombo.ContainsItem(depthStencilFormat.ToString()))
                                depthstencilCombo.AddItem(depthStencilFormat.ToString(),
                                    depthStencilFormat);
                        }
                        depthstencilCombo.SetSelectedByData(
                            GlobalSettings.presentParams.AutoDepthStencilFormat);
                    }
                    else
                    {
                        if (!depthstencilCombo.ContainsItem("(not used)"))
                            depthstencilCombo.AddItem("(not used)", null);
                    }
                }
            }
        }
        //--------------------------------------------------
        private void SetWindowed(bool windowed, int _dialogID, int _win, int _full)
        {
            // The two buttons are always set to opposite states, so exactly one mode shows as
            // checked.
            getRadioButton(_dialogID, _win).IsChecked = windowed;
            getRadioButton(_dialogID, _full).IsChecked = !windowed;
        }
        //--------------------------------------------------
        public void SetResolution(object _width, object _height)
        {
            // Both values go through Convert.ToInt32, as in SetRefreshRate. In windowed mode Apply
            // later replaces them with the client area size.
            GlobalSettings.presentParams.BackBufferWidth = Convert.ToInt32(_width);
            GlobalSettings.presentParams.BackBufferHeight = Convert.ToInt32(_height);
        }
    }
}
