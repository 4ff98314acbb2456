/*
 * Runs the engine assembly referenced under the EngineExe alias through its entry point. A game
 * whose start script writes started.txt ends with exit code 0 after a few frames. A folder without
 * Window.dat ends with -1 and an Errors.log report.
 */
extern alias EngineExe;
using System.IO;
using System.Reflection;
using Common;
using Xunit;

namespace Tests
{
    public class EngineExeTests
    {
        /// <summary>
        /// Passed to EngineRun.Start in place of FrmMain.Main; Core only locates the aliased
        /// assembly.
        /// </summary>
        static readonly MethodInfo main = typeof(EngineExe::Common.Class.EngineClasses.Core).Assembly.EntryPoint;

        [Fact]
        public void EngineExeLoadsThroughCoreAndRunsTheLoopUntilTheWindowCloses()
        {
            EngineRun.MakeGame("local f = io.open(\"started.txt\", \"w\") f:write(\"started\") f:close()\n");
            int code = EngineRun.Start(() => File.Exists(Path.Combine(EngineRun.Folder, "started.txt")) && Engine.Framework.Device.PresentCount > 3, 30000, main);

            Assert.Equal(0, code);
            Assert.Contains("[Trial Version]", EngineRun.Messages[0]);
            Assert.Equal("", EngineRun.Errors());
        }

        [Fact]
        public void EngineExeEndsWithMinusOneWithoutWindowDatAndItsReportCarriesTheProduct()
        {
            EngineRun.MakeGame("");
            File.Delete(Path.Combine(EngineRun.Folder, "Window.dat"));
            Assert.Equal(-1, EngineRun.Start(() => true, 30000, main));
            Assert.Contains("Reinstall the game.", EngineRun.Messages[0]);
            Assert.Contains("(http://chat-engine.example 2.3.37.0)", EngineRun.Errors());
        }
    }
}
