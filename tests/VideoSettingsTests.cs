/*
 * Builds small Lua games around the VideoSettings script class, runs the engine, and checks what
 * the scripts and the engine state report. Each test joins the shared Dialog prefix with its own
 * script and passes it to EngineRun.MakeGame. EngineRun.Start then runs the engine until a
 * predicate returns true. The script writes its findings to result.txt in EngineRun.Folder. After
 * the run the tests compare that text, captured device and GUI state, and an empty
 * EngineRun.Errors.
 */
using System.Drawing;
using System.IO;
using Common;
using Common.UI;
using DRALETEC.Class;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    public class VideoSettingsTests
    {
        /// <summary>
        /// Every script starts with this prefix: it registers both script classes before they are
        /// used and creates the dialog as local d. Each test appends its lines to the same chunk,
        /// so d stays in scope for them.
        /// </summary>
        const string Dialog =
            "Scripting_RegisterClass(\"UI\")\n" +
            "Scripting_RegisterClass(\"VideoSettings\")\n" +
            "local d = UI.AddDialog(\"video\", 10, 10, 400, 300, false, -1, -1, -1, -1, 20, -16777216, \"Video\", -1, false, true, true, true, false, \"Arial\", 12, false, false)\n";

        /// <summary>
        /// Only called after Start returns, when the script has already written the file.
        /// </summary>
        static string result()
        {
            return File.ReadAllText(Path.Combine(EngineRun.Folder, "result.txt"));
        }

        /// <summary>
        /// Stop predicate for Start. Stopping as soon as the file exists could end the run before
        /// drawing, so it also waits for more than three presents on the device.
        /// </summary>
        static bool written()
        {
            return File.Exists(Path.Combine(EngineRun.Folder, "result.txt")) && Engine.Framework.Device.PresentCount > 3;
        }

        [Fact]
        public void TheGettersListWhatTheEnumerationHoldsForTheCurrentChoice()
        {
            // A single f:write call joins every getter's result with "|", so the expected string
            // lists the getters in the same order as the calls.
            EngineRun.MakeGame(Dialog +
                "local f = io.open(\"result.txt\", \"w\")\n" +
                "f:write(VideoSettings.GetResolutions(), \"|\", VideoSettings.GetAdapterFormats(true), \"|\", VideoSettings.GetBackBuffers(false), \"|\",\n" +
                "  VideoSettings.GetMultiSampleTypes(), \"|\", VideoSettings.GetDepthStencils(), \"|\", VideoSettings.GetDevices(), \"|\", VideoSettings.GetAdapter(), \"|\", VideoSettings.GetVertexs())\n" +
                "f:close()\n");
            // The run must end with code 0 before the file is read.
            Assert.Equal(0, EngineRun.Start(written));

            // The last listed resolution is the primary screen's own size, so that part of the
            // expected text is built at run time; a 1920 x 1080 screen adds "1920 x 1080" after
            // "1024 x 768".
            Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            Assert.Equal("640 x 480,800 x 600,1024 x 768," + screen.Width + " x " + screen.Height +
                "|X8R8G8B8|A8R8G8B8,X8R8G8B8|None,FourSamples|D16,D24S8,D32|Hardware|stand-in display adapter|HardwareVertexProcessing,SoftwareVertexProcessing,MixedVertexProcessing", result());

            // The depth formats go with the back buffer, and D32 cannot be multisampled.
            VideoSettings video = new VideoSettings();
            // With the 16-bit back buffer, D16 is the only depth format left.
            video.SetBackBuffer("R5G6B5");
            Assert.Equal("D16", video.GetDepthStencils());
            video.SetBackBuffer("X8R8G8B8");
            // After choosing D32, None is the only multisample type left.
            video.SetDepthStencil("D32");
            Assert.Equal("None", video.GetMultiSampleTypes());
            // FourSamples is not on the list, so setting it leaves the choice at None.
            video.SetMultiSampleType("FourSamples");
            Assert.Equal("None", video.GetMultiSampleType());
            // With D24S8 the same FourSamples request is kept, and the maximum quality reads 1.
            video.SetDepthStencil("D24S8");
            video.SetMultiSampleType("FourSamples");
            Assert.Equal("D24S8 FourSamples 1", video.GetDepthStencil() + " " + video.GetMultiSampleType() + " " + video.GetMultiSampleMaxQuality());
            // Here the width is given as a string and the height as a long; at 800 x 600 the
            // refresh rate list holds only 60.
            video.SetResolution("800", 600L);
            Assert.Equal("60", video.GetRefreshRates());
            Assert.Equal("", EngineRun.Errors());
        }

        [Fact]
        public void FillFindsTheDialogByItsIdAndShowsEachEntryOnce()
        {
            // The video dialog goes behind the other, so its place in the list is not its ID.
            EngineRun.MakeGame(Dialog +
                "UI.AddDialog(\"other\", 0, 0, 100, 40, false, -1, -1, -1, -1, 20, -16777216, \"Other\", -1, false, true, true, true, false, \"Arial\", 12, false, false)\n" +
                "UI.DialogSendToBack(d)\n" +
                "local back = UI.AddComboBox(\"back\", d, 10, 10, 200, 24, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "local format = UI.AddComboBox(\"format\", d, 10, 40, 200, 24, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "local ms = UI.AddComboBox(\"ms\", d, 10, 70, 200, 24, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "VideoSettings.FillBackBuffer(d, back, true)\n" +
                "for i = 1, 2 do\n" +
                "  VideoSettings.FillBackBuffer(d, back, false)\n" +
                "  VideoSettings.FillAdaptherFormat(d, format, false)\n" +
                "  VideoSettings.FillMultiSampleType(d, ms)\n" +
                "end\n" +
                "local present = UI.AddComboBox(\"present\", d, 10, 100, 200, 24, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "local vertex = UI.AddComboBox(\"vertex\", d, 10, 130, 200, 24, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "local depth = UI.AddComboBox(\"depth\", d, 10, 160, 200, 24, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "local counts = \"\"\n" +
                "for i = 1, 2 do\n" +
                "  VideoSettings.FillPresent(d, present) VideoSettings.FillVertex(d, vertex) VideoSettings.FillDepthStencil(d, depth)\n" +
                "  counts = counts .. \" \" .. UI.ComboBoxItemCount(d, present) .. UI.ComboBoxItemCount(d, vertex) .. UI.ComboBoxItemCount(d, depth)\n" +
                "  -- Full screen has no 16-bit back buffer: then no settings match.\n" +
                "  VideoSettings.OnWindowedFullscreenChanged(false) VideoSettings.SetBackBuffer(\"R5G6B5\")\n" +
                "end\n" +
                "local f = io.open(\"result.txt\", \"w\") f:write(d, counts) f:close()\n");
            // The loops run each fill twice, so duplicated entries would show up in the item
            // counts.
            Assert.Equal(0, EngineRun.Start(written));

            // The script writes d first and each count group after a space, so the first
            // space-separated token is the dialog ID.
            Dialog video = Engine.Interface.DialogFromID(int.Parse(result().Split(' ')[0]));
            // Each pass appends the present, vertex and depth counts as digits: 2, 3 and 3 while
            // windowed give " 233", and full screen with R5G6B5 gives " 000".
            Assert.EndsWith(" 233 000", result());
            // Sending the dialog to back puts it at index 0, while d is its ID; the fills reached
            // it through that ID.
            Assert.Same(video, Engine.Interface.Dialogs[0]);
            // Combo boxes are indexed in the order they were added: back, format, ms.
            ComboBox back = video.GetComboBox(0), format = video.GetComboBox(1), ms = video.GetComboBox(2);
            // Full screen has no 16-bit back buffer: what the windowed fill listed is gone.
            Assert.Equal(2, back.ItemCount);
            Assert.False(back.ContainsItem("R5G6B5"));
            // The refill also sets a selection, X8R8G8B8, which is available in full screen.
            Assert.Equal(Format.X8R8G8B8, back.GetSelectedData());
            Assert.Equal(1, format.ItemCount);
            // The multisample list is not doubled by the second pass, and its selection stays at
            // None.
            Assert.Equal(2, ms.ItemCount);
            Assert.Equal(MultiSampleType.None, ms.GetSelectedData());
            Assert.Equal("", EngineRun.Errors());
        }

        [Fact]
        public void ApplyRemakesTheDeviceResetsTheEngineAndTheGuiDrawsOnTheNewOne()
        {
            // The script switches to full screen between two resolutions and then calls Apply.
            // Window_Resize counts how often the engine resets.
            EngineRun.MakeGame(Dialog +
                "UI.AddButton(\"ok\", d, \"OK\", 10, 50, 100, 30, 0, 0, 0, 0, false, \"Arial\", 12, false, false, -1)\n" +
                "resets = 0\n" +
                "function Window_Resize() resets = resets + 1 end\n" +
                "VideoSettings.SetResolution(800, 600)\n" +
                "VideoSettings.SetMultiSampleType(\"FourSamples\")\n" +
                "VideoSettings.ToggleFUllscreenWindowed(false)\n" +
                "VideoSettings.SetResolution(1024, 768)\n" +
                "VideoSettings.Apply()\n" +
                "local f = io.open(\"result.txt\", \"w\") f:write(resets, \" \", tostring(VideoSettings.GetIsWindowed())) f:close()\n");
            // State is captured inside the predicate because the device is already disposed by the
            // time Start returns (see the last checks).
            Device applied = null;
            Sprite batch = null;
            Size surface = Size.Empty, client = Size.Empty;
            MultiSampleType multiSample = MultiSampleType.None;
            object windowed = null;
            // Returns false until the script has written its file. It then records the device and
            // GUI state, switches back to a window through Lua, and ends the run.
            Assert.Equal(0, EngineRun.Start(() =>
            {
                if (!written())
                    return false;
                applied = Engine.Framework.Device;
                batch = Engine.batchSprite;
                surface = new Size(Engine.SurfaceDescription.Width, Engine.SurfaceDescription.Height);
                multiSample = Engine.Framework.DeviceSettings.presentParams.MultiSample;
                // Back to a window, from a Lua handler as a settings menu does it.
                Engine.Scripting.DoString("VideoSettings.ToggleFUllscreenWindowed(true) windowed = VideoSettings.GetIsWindowed()");
                windowed = Engine.Scripting.Lua["windowed"];
                client = Engine.Framework.WindowForm.ClientSize;
                return true;
            }));

            // The resize handler ran twice, and the game was full screen when the script wrote the
            // file.
            Assert.Equal("2 false", result());
            Assert.Equal(new Size(1024, 768), surface);
            Assert.Equal(MultiSampleType.FourSamples, multiSample);
            // The sprite batch was rebuilt on the applied device, and the GUI drew primitives on
            // it.
            Assert.Same(applied, batch.Device);
            Assert.True(applied.UserPrimitiveCount > 0);
            // By the time Start returns, the captured device has been disposed.
            Assert.True(applied.Disposed);
            Assert.Equal(true, windowed);
            // After returning to a window, the client area matches the surface size.
            Assert.Equal(client, new Size(Engine.SurfaceDescription.Width, Engine.SurfaceDescription.Height));
            Assert.Equal("", EngineRun.Errors());
        }
    }
}
