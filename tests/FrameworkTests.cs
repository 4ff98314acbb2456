/*
 * Exercises the Direct3D Framework directly, and the script cipher. A window is made first, then
 * the device, and its creation, reset and disposal are recorded as events. The device follows
 * window resizes and is rebuilt from edited settings. CryptorEngine round-trips a script holding a
 * non-ASCII character.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Common.Class;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Accept answers every device check the same way, and each accepted device is set to
        /// software vertex processing.
        /// </summary>
        class Creation : IDeviceCreation
        {
            public bool Accept;
            public bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool windowed) { return Accept; }
            public void ModifyDeviceSettings(DeviceSettings settings, Caps caps) { settings.BehaviorFlags = CreateFlags.SoftwareVertexProcessing; }
        }

        [Fact]
        public void TheDeviceFollowsTheWindowAndIsRemadeFromSettings()
        {
            using (Framework fw = new Framework())
            {
                List<string> seen = new List<string>();
                fw.DeviceCreated += (s, e) => seen.Add("created");
                fw.DeviceReset += (s, e) => seen.Add("reset " + e.BackBufferDescription.Width + "x" + e.BackBufferDescription.Height);
                fw.DeviceLost += (s, e) => seen.Add("lost");
                fw.Disposing += (s, e) => seen.Add("disposing");
                fw.CreateWindow(null, null, 0, 0, FormStartPosition.Manual);
                fw.WindowForm.ClientSize = new Size(320, 200);

                // With nothing acceptable, CreateDevice throws and leaves Device null.
                Assert.Throws<InvalidOperationException>(() => fw.CreateDevice(0, true, 640, 480, new Creation { Accept = false }));
                Assert.Null(fw.Device);

                fw.CreateDevice(0, true, 640, 480, new Creation { Accept = true });
                // The reset reports the window's 320x200 client size rather than the 640x480
                // passed in.
                Assert.Equal(new[] { "created", "reset 320x200" }, seen);
                Assert.Equal(CreateFlags.SoftwareVertexProcessing, fw.DeviceSettings.BehaviorFlags);

                fw.WindowForm.ClientSize = new Size(400, 300);
                fw.HandlePossibleSizeChange();
                Assert.Equal("reset 400x300", seen[seen.Count - 1]);

                Device first = fw.Device;
                DeviceSettings settings = fw.DeviceSettings.Clone();
                settings.presentParams.BackBufferWidth = 200;
                settings.presentParams.BackBufferHeight = 100;
                // Passing an edited clone replaces the device: the old one is disposed and the
                // client area takes the 200x100 back buffer, without raising Disposing, which only
                // disposing the Framework raises.
                fw.CreateDeviceFromSettings(settings);
                Assert.True(first.Disposed);
                Assert.Equal(new Size(200, 100), fw.WindowForm.ClientSize);
                Assert.DoesNotContain("disposing", seen);
                fw.Dispose();
                Assert.Equal("disposing", seen[seen.Count - 1]);
            }
        }

        [Fact]
        public void ScriptsAreReadFromThePackThroughCryptorEngine()
        {
            string secret = CryptorEngine.Encrypt("x = 'é'\n", true);
            Assert.NotEqual("x = 'é'\n", secret);
            Assert.Equal("x = 'é'\n", CryptorEngine.Decrypt(secret, true));
            // A name that is not in the script pack decrypts to null.
            Assert.Null(CryptorEngine.Decrypt(ScriptingResources.GetString("missing.lua"), true));
        }
    }
}
