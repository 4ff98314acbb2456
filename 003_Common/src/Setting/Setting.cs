using System;
using System.IO;
using System.Windows.Forms;

namespace Common.Setting
{
    /// <summary>
    /// The application settings under the name the engine's parts use.
    /// </summary>
    public class App : Common.Class.ApplicationSettings
    {
    }

    /// <summary>
    /// The folders the engine reads and writes. The game's own folders sit next to the program.
    /// </summary>
    public static class FileLocations
    {
        /// <summary>The user's documents, ending with a separator.</summary>
        public static string MyDocuments { get { return Common.Class.ApplicationSettings.MyDocuments; } }

        /// <summary>The game folder.</summary>
        public static string ProjectPath { get { return Application.StartupPath; } }

        /// <summary>The game's Temp folder, where maps saved in play go; no trailing separator.</summary>
        public static string TempFolder { get { return Path.Combine(ProjectPath, "Temp"); } }

        /// <summary>The game's script pack and the .NET plug-ins that scripts bind.</summary>
        public static string ScriptsFolder { get { return Path.Combine(ProjectPath, "Scripts"); } }
    }
}

namespace Common
{
    /// <summary>
    /// The editor's project location; empty in a game.
    /// </summary>
    public static class EditorClass
    {
        /// <summary>The folder holding the editor's projects, ending with a separator.</summary>
        public static string ProjectPath = "";
    }
}
