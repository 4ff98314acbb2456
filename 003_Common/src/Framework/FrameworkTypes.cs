using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Common
{
    /// <summary>What the framework calls once a frame: move the game on, then draw it.</summary>
    public interface IFrameworkCallback
    {
        void Update(Device device, double appTime, float elapsedTime);
        void Draw(Device device, double appTime, float elapsedTime);
    }

    /// <summary>Lets the program refuse a device and adjust its settings before it is made.</summary>
    public interface IDeviceCreation
    {
        bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool windowed);
        void ModifyDeviceSettings(DeviceSettings settings, Caps caps);
    }

    public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

    public delegate IntPtr WndProcCallback(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(Device device, SurfaceDescription backBufferDescription)
        {
            Device = device;
            BackBufferDescription = backBufferDescription;
        }

        public Device Device { get; private set; }
        public SurfaceDescription BackBufferDescription { get; private set; }
    }

    /// <summary>Where the framework is in its life.</summary>
    public class FrameworkState
    {
        public bool IsInited;
        public bool WasWindowCreated;
        public bool WasDeviceCreateCalled;
        public bool WasDeviceCreated;
        public bool IsInsideDeviceCallback;
        public bool IsInsideMainloop;
        public int ApplicationExitCode;
        /// <summary>The screen area the cursor is kept in while in full screen.</summary>
        public Rectangle FullScreenClientRectangle;
    }

    /// <summary>The game's clock in seconds; stops while the framework's time is paused.</summary>
    public static class FrameworkTimer
    {
        static readonly Stopwatch watch = Stopwatch.StartNew();
        static double lastTime;

        public static double GetTime()
        {
            return watch.Elapsed.TotalSeconds;
        }

        /// <summary>Seconds since the last call.</summary>
        public static double GetElapsedTime()
        {
            double now = GetTime();
            double elapsed = now - lastTime;
            lastTime = now;
            return elapsed;
        }

        public static void Reset()
        {
            lastTime = 0;
            if (watch.IsRunning) watch.Restart(); else watch.Reset();
        }

        public static void Stop() { watch.Stop(); }
        public static void Start() { watch.Start(); }
    }

    /// <summary>
    /// Window message numbers (as Windows numbers them, which is also what Windows Forms hands a
    /// window's WndProc on Mono) and the keyboard state seen by the game window.
    /// </summary>
    public static class NativeMethods
    {
        public enum WindowMessage : uint
        {
            Activate = 0x0006,
            SetFocus = 0x0007,
            KillFocus = 0x0008,
            Close = 0x0010,
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            Character = 0x0102,
            SystemKeyDown = 0x0104,
            SystemKeyUp = 0x0105,
            MouseMove = 0x0200,
            LeftButtonDown = 0x0201,
            LeftButtonUp = 0x0202,
            LeftButtonDoubleClick = 0x0203,
            RightButtonDown = 0x0204,
            RightButtonUp = 0x0205,
            RightButtonDoubleClick = 0x0206,
            MiddleButtonDown = 0x0207,
            MiddleButtonUp = 0x0208,
            MiddleButtonDoubleClick = 0x0209,
            MouseWheel = 0x020A,
        }

        static readonly HashSet<Keys> down = new HashSet<Keys>();

        /// <summary>The game window reports each key as it goes down or up.</summary>
        internal static void SetKey(Keys key, bool isDown)
        {
            lock (down)
            {
                if (isDown) down.Add(key); else down.Remove(key);
            }
        }

        /// <summary>Is the key held now; the modifiers are read from Windows Forms directly.</summary>
        public static bool IsKeyDown(Keys key)
        {
            switch (key)
            {
                case Keys.ShiftKey: return (Control.ModifierKeys & Keys.Shift) != 0;
                case Keys.ControlKey: return (Control.ModifierKeys & Keys.Control) != 0;
                case Keys.Menu: return (Control.ModifierKeys & Keys.Alt) != 0;
            }
            lock (down)
            {
                return down.Contains(key);
            }
        }

        /// <summary>Every key held now.</summary>
        internal static Keys[] KeysDown()
        {
            lock (down)
            {
                Keys[] keys = new Keys[down.Count];
                down.CopyTo(keys);
                return keys;
            }
        }
    }
}
