// Stand-in for the game editor, which is not part of this code: it writes a small playable game
// into a folder (next to the engine) with the engine's own classes, the way the editor's build
// does. It has no licence, so the game it makes is a trial game.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Common.Class;
using Common.Class.EditorClasses;

namespace GameMaker
{
    public static partial class Program
    {
        /// <summary>The sample's start script: a dialog with a label and a button.</summary>
        const string StartScript =
@"-- Sample game: the start menu.
Scripting_RegisterClass(""UI"")
local menu = UI.AddDialog(""menu"", 100, 80, 320, 200, false, -14671840, -14671840, -12566464, -12566464, 24, -16744320, ""Sample Game"", -1, false, true, true, true, true, ""Arial"", 12, false, false)
UI.AddLabel(""welcome"", menu, ""Welcome to the sample game."", 20, 20, 280, 30, 0, 0, ""Arial"", 12, false, false, -1)
local start = UI.AddButton(""start"", menu, ""Start"", 20, 100, 120, 40, 0, 0, 0, 0, false, ""Arial"", 12, false, false, -1)
UI.SetButtonClickEvent(menu, start, ""local f = io.open('clicked.txt', 'a') f:write('Start\\n') f:close()"")
local f = io.open(""started.txt"", ""w"")
f:write(""started\n"")
f:close()
";

        /// <summary>
        /// Writes the sample game into the folder given (default: the current folder); with a second
        /// argument "board", its start script is the board sample's.
        /// </summary>
        static int Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            Write(folder, "Start.vlua", args.Length > 1 && args[1] == "board" ? BoardScript : StartScript);
            Console.WriteLine("Sample game written to " + folder);
            return 0;
        }

        static void Save(string file, object settings)
        {
            using (Stream stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, settings);
        }

        /// <summary>The game's settings, its start script and its folders.</summary>
        public static void Write(string folder, string startScriptName, string startScript)
        {
            Directory.CreateDirectory(folder);
            FormSettings form = new FormSettings();
            form.Text = "Sample Game";
            form.Size = new Size(800, 600);
            Save(Path.Combine(folder, "Window.dat"), form);

            ScriptSettings script = new ScriptSettings();
            script.StartScript = startScriptName;
            Save(Path.Combine(folder, "Scripting.dat"), script);

            // The editor marks a game built without a licence as a trial.
            ApplicationSettings.UserEmail = "Trial";
            Save(Path.Combine(folder, "Data.dat"), SampleData());

            // Name, board line, player, items, NPCs, events, spells, a-spells, version, then the
            // engine's settings (no update check).
            File.WriteAllText(Path.Combine(folder, "Game.dat"),
                "Sample Game\n0|0\n\n\n\n\n\n\n1.0.0.0\nFalse\n\n\n\n\n30\nFalse\n");

            foreach (string pack in new[] { "Scripts", "Maps", "Sound", "Meshes", "Textures", "Media", "Temp" })
                Directory.CreateDirectory(Path.Combine(folder, pack));
            WriteBoard(folder);
            File.WriteAllText(Path.Combine(folder, "Scripts", startScriptName), CryptorEngine.Encrypt(startScript, true));
        }
    }
}
