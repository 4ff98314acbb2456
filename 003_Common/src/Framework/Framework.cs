/*
 * Sets up a game window, builds a Direct3D device in it and runs a timer-driven frame loop that
 * calls the program's callback to update and draw. A caller sets the callback interfaces, then
 * calls CreateWindow, then CreateDevice, and hooks OnApplicationIdle, whose first call starts the
 * frame timer. The DeviceCreated, DeviceReset and DeviceLost events tell listeners when to build
 * and release their device-bound resources, and a window resize raises them again. FrameworkState
 * records how far setup has got and whether a device event handler is running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Setting;

namespace Common
{
    /// <summary>
    /// The game window, its Direct3D device and the frame loop. The device is made once the
    /// window exists and is remade from new settings on request; each frame the callback's
    /// Update and Draw run, paced by App.FPSTiming.
    /// </summary>
    public class Framework : IDisposable
    {
        /// <summary>
        /// The target of each frame's Update and Draw; frame does nothing while it is null.
        /// </summary>
        IFrameworkCallback callback;
        IDeviceCreation deviceCreation;
        WndProcCallback wndProc;
        /// <summary>
        /// Null until the first idle event; its existence is what marks the frame loop as started.
        /// </summary>
        Timer frameTimer;
        /// <summary>
        /// While timePaused is set, frames report an elapsed time of 0; while renderingPaused is
        /// set, Update still runs but Draw and Present are skipped.
        /// </summary>
        bool timePaused, renderingPaused;
        /// <summary>
        /// cursorHidden records whether Cursor.Hide was last called, so Hide and Show are only
        /// called when the wanted state changes and stay paired.
        /// </summary>
        bool showCursorWhenFullScreen, clipCursorWhenFullScreen, cursorHidden;
        /// <summary>
        /// The clock time of the previous frame; each frame's elapsed time is the current time
        /// minus this, and it starts at 0.
        /// </summary>
        double lastFrameTime;

        /// <summary>
        /// Set once by Dispose and checked by the idle handler and by frame so that nothing runs
        /// after disposal.
        /// </summary>
        public bool isDisposed;

        /// <summary>The one language table of the engine.</summary>
        public static Language.Lang GlobalLang { get { return App.Lang; } }

        public FrameworkState State { get; } = new FrameworkState();
        public int ExitCode { get { return State.ApplicationExitCode; } }

        public Control Window { get; private set; }
        public Form WindowForm { get; private set; }
        /// <summary>The program's main form.</summary>
        public Form ApplicationWindow { get; set; }
        /// <summary>The control the device presents to; the game window unless set.</summary>
        public Control RenderTo { get; set; }
        public Device Device { get; private set; }
        public DeviceSettings DeviceSettings { get; private set; }
        /// <summary>Timers that run with the game; a new script clears them.</summary>
        public List<Timer> Timers { get; } = new List<Timer>();

        public event DeviceEventHandler DeviceCreated;
        public event DeviceEventHandler DeviceReset;
        public event EventHandler DeviceLost;
        /// <summary>Raised once, when the framework itself is disposed.</summary>
        public event EventHandler Disposing;

        public void SetCursorSettings(bool showCursorWhenFullScreen, bool clipCursorWhenFullScreen)
        {
            this.showCursorWhenFullScreen = showCursorWhenFullScreen;
            this.clipCursorWhenFullScreen = clipCursorWhenFullScreen;
        }

        public void Initialize(bool isInited)
        {
            State.IsInited = isInited;
        }

        public void SetWndProcCallback(WndProcCallback callback)
        {
            wndProc = callback;
        }

        public void SetCallbackInterface(IFrameworkCallback callback)
        {
            this.callback = callback;
        }

        /// <summary>Makes the game window; the device is made later, in it.</summary>
        public void CreateWindow(Icon icon, MainMenu menu, int x, int y, FormStartPosition startPosition)
        {
            FrameworkWindow form = new FrameworkWindow(this);
            form.Icon = icon;
            form.Menu = menu;
            form.StartPosition = startPosition;
            form.Location = new Point(x, y);
            form.KeyPreview = true;
            // Key presses and releases on the form are recorded with NativeMethods.SetKey;
            // KeyPreview lets the form see them before a focused child control.
            form.KeyDown += (s, e) => NativeMethods.SetKey(e.KeyCode, true);
            form.KeyUp += (s, e) => NativeMethods.SetKey(e.KeyCode, false);
            // Every resize goes through HandlePossibleSizeChange, which returns at once until a
            // windowed device exists.
            form.Resize += (s, e) => HandlePossibleSizeChange();
            Window = WindowForm = form;
            State.WasWindowCreated = true;
        }

        /// <summary>
        /// Makes the device in the game window: windowed, its back buffer is the window's client
        /// area (the suggested size where there is no window yet).
        /// </summary>
        public void CreateDevice(uint adapterOrdinal, bool windowed, int suggestedWidth, int suggestedHeight, IDeviceCreation deviceCreation)
        {
            State.WasDeviceCreateCalled = true;
            this.deviceCreation = deviceCreation;

            DeviceSettings settings = new DeviceSettings();
            settings.AdapterOrdinal = adapterOrdinal;
            settings.DeviceType = DeviceType.Hardware;
            // The adapter format comes from the adapter's current display mode and is also used as
            // the back buffer format.
            settings.AdapterFormat = Manager.Adapters[(int)adapterOrdinal].CurrentDisplayMode.Format;
            settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
            settings.presentParams = new PresentParameters();
            settings.presentParams.Windowed = windowed;
            settings.presentParams.SwapEffect = SwapEffect.Discard;
            settings.presentParams.BackBufferFormat = settings.AdapterFormat;
            settings.presentParams.EnableAutoDepthStencil = true;
            settings.presentParams.AutoDepthStencilFormat = Format.D16;
            // Windowed with an existing window of client size 800x600, the back buffer is 800x600
            // and a suggested 1024x768 is ignored; in full screen, or before CreateWindow, the
            // suggested size is used.
            settings.presentParams.BackBufferWidth = windowed && Window != null ? Window.ClientSize.Width : suggestedWidth;
            settings.presentParams.BackBufferHeight = windowed && Window != null ? Window.ClientSize.Height : suggestedHeight;

            if (deviceCreation != null)
            {
                // The acceptance test is run over the enumerated devices and then on this
                // adapter's caps; a rejection throws the localized error before any device is
                // made, and an accepted one lets the settings be changed before creation.
                Enumeration.Enumerate(deviceCreation.IsDeviceAcceptable);
                Caps caps = Manager.GetDeviceCaps((int)adapterOrdinal, settings.DeviceType);
                if (!deviceCreation.IsDeviceAcceptable(caps, settings.AdapterFormat, settings.presentParams.BackBufferFormat, windowed))
                {
                    throw new InvalidOperationException(GlobalLang.GetString("@ErrorNoCompatibleDevice"));
                }
                deviceCreation.ModifyDeviceSettings(settings, caps);
            }
            CreateDeviceFromSettings(settings);
        }

        /// <summary>
        /// Replaces the device by one made from the settings: DeviceLost for the old one, then
        /// DeviceCreated and DeviceReset for the new one.
        /// </summary>
        public void CreateDeviceFromSettings(DeviceSettings settings)
        {
            State.WasDeviceCreateCalled = true;
            // Listeners get DeviceLost while the old device still exists, so they can release what
            // they hold on it before it is disposed.
            if (Device != null)
            {
                raiseLost();
                Device.Dispose();
            }

            // A clone of the settings is stored, not the caller's object.
            DeviceSettings = settings.Clone();
            // The window's border, size and cursor are set before the device is made, so the
            // window matches the back buffer size.
            applyWindowMode(DeviceSettings.presentParams);
            Device = new Device((int)DeviceSettings.AdapterOrdinal, DeviceSettings.DeviceType, RenderTo ?? Window, DeviceSettings.BehaviorFlags, DeviceSettings.presentParams);
            State.WasDeviceCreated = true;

            // The flag stays set while the DeviceCreated and DeviceReset handlers run and is
            // cleared in finally even if a handler throws.
            State.IsInsideDeviceCallback = true;
            try
            {
                if (DeviceCreated != null) DeviceCreated(this, new DeviceEventArgs(Device, backBufferDescription()));
                raiseReset();
            }
            finally
            {
                State.IsInsideDeviceCallback = false;
            }
        }

        /// <summary>
        /// In a window, the back buffer follows the client area: a new size resets the device.
        /// </summary>
        public void HandlePossibleSizeChange()
        {
            // Nothing happens with no device, with no window, in full screen, or when the client
            // area has no size, as when the window is minimized.
            if (Device == null || Window == null || !IsWindowed())
                return;
            Size client = Window.ClientSize;
            if (client.Width <= 0 || client.Height <= 0)
                return;
            PresentParameters pp = DeviceSettings.presentParams;
            if (pp.BackBufferWidth == client.Width && pp.BackBufferHeight == client.Height)
                return;

            // The device is neither reset nor recreated here; listeners get DeviceLost, the new
            // size is written into the present parameters, and then DeviceReset is raised.
            raiseLost();
            pp.BackBufferWidth = client.Width;
            pp.BackBufferHeight = client.Height;
            State.IsInsideDeviceCallback = true;
            try
            {
                raiseReset();
            }
            finally
            {
                State.IsInsideDeviceCallback = false;
            }
        }

        public bool IsWindowed()
        {
            // With no settings yet the framework counts as windowed.
            return DeviceSettings == null || DeviceSettings.presentParams.Windowed;
        }

        /// <summary>Stops the game's clock and/or its drawing until unpaused.</summary>
        public void Pause(bool pauseTime, bool pauseRendering)
        {
            // The clock is stopped or started only when the paused state actually changes.
            if (pauseTime && !timePaused) FrameworkTimer.Stop();
            if (!pauseTime && timePaused) FrameworkTimer.Start();
            timePaused = pauseTime;
            renderingPaused = pauseRendering;
        }

        /// <summary>
        /// Hooked to Application.Idle: starts the frame timer that runs a frame every
        /// App.FPSTiming (in 100 ns ticks).
        /// </summary>
        public void OnApplicationIdle(object sender, EventArgs e)
        {
            // Only the first idle event after creation makes the timer; every later one returns
            // here.
            if (frameTimer != null || isDisposed)
                return;
            frameTimer = new Timer();
            // FPSTiming is in 100 ns ticks, so 166667 gives an interval of 16 ms; any value under
            // 10000 still gives the minimum of 1 ms.
            frameTimer.Interval = Math.Max(1, (int)(App.FPSTiming / 10000f));
            frameTimer.Tick += (s, a) => frame();
            frameTimer.Start();
        }

        /// <summary>One frame: Update, then Draw and Present unless drawing is paused.</summary>
        void frame()
        {
            // Frames are skipped before setup is complete and after the framework or its window is
            // disposed.
            if (isDisposed || Device == null || callback == null || WindowForm == null || WindowForm.IsDisposed)
                return;
            double time = FrameworkTimer.GetTime();
            // lastFrameTime is updated even while time is paused, so unpausing does not report the
            // paused span as one long frame.
            float elapsed = timePaused ? 0 : (float)(time - lastFrameTime);
            lastFrameTime = time;

            callback.Update(Device, time, elapsed);
            // Device is checked again after Update returns.
            if (!renderingPaused && Device != null)
            {
                callback.Draw(Device, time, elapsed);
                Device.Present();
            }
        }

        /// <summary>Ends the game: the window closes and the program returns exitCode.</summary>
        public void Shutdown(int exitCode)
        {
            // The exit code is stored first so ExitCode returns it; the window is closed only if
            // it still exists and has a handle.
            State.ApplicationExitCode = exitCode;
            if (frameTimer != null) frameTimer.Stop();
            if (WindowForm != null && !WindowForm.IsDisposed && WindowForm.IsHandleCreated)
                WindowForm.Close();
        }

        void applyWindowMode(PresentParameters pp)
        {
            if (WindowForm == null)
                return;
            if (pp.Windowed)
            {
                // Windowed: a sizable border, a client area equal to the back buffer and no cursor
                // clipping.
                WindowForm.FormBorderStyle = FormBorderStyle.Sizable;
                WindowForm.ClientSize = new Size(pp.BackBufferWidth, pp.BackBufferHeight);
                Cursor.Clip = Rectangle.Empty;
            }
            else
            {
                WindowForm.FormBorderStyle = FormBorderStyle.None;
                // Full screen: a borderless window at the screen's top-left corner, sized to the
                // back buffer; the cursor is clipped to it only if clipping was asked for.
                Rectangle screen = Screen.FromControl(WindowForm).Bounds;
                WindowForm.Bounds = new Rectangle(screen.X, screen.Y, pp.BackBufferWidth, pp.BackBufferHeight);
                State.FullScreenClientRectangle = WindowForm.Bounds;
                if (clipCursorWhenFullScreen) Cursor.Clip = State.FullScreenClientRectangle;
            }
            // The cursor is hidden only in full screen, and only when showing it there was not
            // asked for.
            bool hide = !pp.Windowed && !showCursorWhenFullScreen;
            if (hide != cursorHidden)
            {
                if (hide) Cursor.Hide(); else Cursor.Show();
                cursorHidden = hide;
            }
        }

        /// <summary>
        /// Describes the back buffer from the stored present parameters; it is passed with both
        /// DeviceCreated and DeviceReset.
        /// </summary>
        SurfaceDescription backBufferDescription()
        {
            PresentParameters pp = DeviceSettings.presentParams;
            return new SurfaceDescription { Width = pp.BackBufferWidth, Height = pp.BackBufferHeight, Format = pp.BackBufferFormat };
        }

        void raiseLost()
        {
            if (DeviceLost != null) DeviceLost(this, EventArgs.Empty);
        }

        void raiseReset()
        {
            if (DeviceReset != null) DeviceReset(this, new DeviceEventArgs(Device, backBufferDescription()));
        }

        public void Dispose()
        {
            // A second call does nothing; the timer goes first so no frame runs, Disposing is
            // raised while the device still exists, then the device and the window are disposed.
            if (isDisposed)
                return;
            isDisposed = true;
            if (frameTimer != null) frameTimer.Dispose();
            if (Disposing != null) Disposing(this, EventArgs.Empty);
            if (Device != null) Device.Dispose();
            if (WindowForm != null) WindowForm.Dispose();
        }

        /// <summary>The game window: hands each message to the program's WndProc callback first.</summary>
        class FrameworkWindow : Form
        {
            readonly Framework framework;

            public FrameworkWindow(Framework framework)
            {
                this.framework = framework;
            }

            /// <summary>
            /// When the callback sets noFurtherProcessing, its result is returned and the form's
            /// own handling is skipped; otherwise the message goes on to the base form.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (framework.wndProc != null)
                {
                    bool noFurtherProcessing = false;
                    IntPtr result = framework.wndProc(m.HWnd, (NativeMethods.WindowMessage)m.Msg, m.WParam, m.LParam, ref noFurtherProcessing);
                    if (noFurtherProcessing)
                    {
                        m.Result = result;
                        return;
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}
