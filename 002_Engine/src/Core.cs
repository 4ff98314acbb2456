using Common;
using DRALETEC;

namespace Common.Class.EngineClasses
{
    /// <summary>
    /// Engine.exe's way into the engine: loading and the main loop are the engine program's own.
    /// </summary>
    public class Core
    {
        /// <summary>Loads every part of the game in the current folder; -1 if a part failed.</summary>
        public int Load(Framework fw, string[] args)
        {
            return FrmMain.engineLoad(fw, args);
        }
    }

    public static class FrameworkLoop
    {
        /// <summary>Runs the engine's main loop on the framework until the window closes.</summary>
        public static void Loop(this Framework fw)
        {
            FrmMain.MainLoop(fw);
        }
    }
}
