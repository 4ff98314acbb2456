/*
 * Starts the engine the way a player does and checks its start-up. The trial notice comes first,
 * and the start script builds a UI dialog and writes a file. Closing the window ends with exit
 * code 0. A missing Window.dat ends with -1, and a script error is logged and shown while the game
 * keeps running.
 */
using System.IO;
using Common;
using Common.UI;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    public class EngineStartTests
    {
        [Fact]
        public void StartShowsTheTrialNoticeRunsTheStartScriptAndEndsWithZeroOnClose()
        {
            EngineRun.MakeGame(
                "Scripting_RegisterClass(\"UI\")\n" +
                "local d = UI.AddDialog(\"menu\", 10, 10, 300, 200, false, -1, -1, -1, -1, 20, -16777216, \"Menu\", -1, false, true, true, true, false, \"Arial\", 12, false, false)\n" +
                "UI.AddLabel(\"title\", d, \"Hello\", 10, 10, 200, 20, 0, 0, \"Arial\", 12, false, false, -1)\n" +
                "UI.AddButton(\"go\", d, \"Go\", 10, 50, 100, 30, 0, 0, 0, 0, false, \"Arial\", 12, false, false, -1)\n" +
                "local f = io.open(\"started.txt\", \"w\") f:write(\"started\") f:close()\n");
            int presents = 0;
            int code = EngineRun.Start(() =>
            {
                // Read inside the predicate while the engine still runs; the value kept after the
                // run is the last count seen before the window closed.
                presents = Engine.Framework.Device.PresentCount;
                return File.Exists(Path.Combine(EngineRun.Folder, "started.txt")) && presents > 3;
            });

            Assert.Equal(0, code);
            Assert.Contains("[Trial Version]", EngineRun.Messages[0]);
            Assert.Equal("started", File.ReadAllText(Path.Combine(EngineRun.Folder, "started.txt")));
            // The label and the button share d's control list, so the label is index 0 and the
            // button index 1.
            Dialog menu = Assert.Single(Engine.Interface.Dialogs);
            Assert.Equal("Hello", menu.GetStaticText(0).Text);
            Assert.Equal("Go", menu.GetButton(1).GetTextCopy());
            Assert.True(presents > 3);
            Assert.Equal("", EngineRun.Errors());
        }

        [Fact]
        public void AGameFolderWithoutWindowDatEndsWithReinstallTheGame()
        {
            EngineRun.MakeGame("");
            File.Delete(Path.Combine(EngineRun.Folder, "Window.dat"));
            Assert.Equal(-1, EngineRun.Start(() => true));
            Assert.Contains("Reinstall the game.", EngineRun.Messages[0]);
        }

        [Fact]
        public void AStartScriptErrorIsReportedAndTheGameRunsOn()
        {
            EngineRun.MakeGame("local x = nil\nx.y = 1\n");
            Assert.Equal(0, EngineRun.Start(() => Engine.Framework.Device.PresentCount > 3));
            Assert.Contains("Lua script error in (Start.vlua)", EngineRun.Errors());
            // Messages[0] is the trial notice, so the box for the Lua error is the second one
            // shown.
            Assert.Contains("attempt to index a nil value", EngineRun.Messages[1]);
        }
    }
}
