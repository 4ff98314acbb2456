/*
 * Keeps process-wide settings in static fields for window appearance, scripting, engine/update
 * options and game data. Load deserializes Window.dat and Scripting.dat, which must exist, and
 * Data.dat, which is optional, all from one folder. SetWindow then applies the loaded Form
 * settings to the framework's window, so Load must run before it. LoadGameData fills Engine from
 * Game.dat next to the executable. Dispose drops Form and Script, empties and drops data, and
 * resets Engine to a fresh instance.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using System.Windows.Forms;
using LEIO;
using System.Drawing;
using Common.Class.EditorClasses;

namespace Common.Setting
{
    public class ProjectSettings
    {
        public static FormSettings Form;
        public static ScriptSettings Script;
        public static EngineSettings Engine = new EngineSettings();
        /// <summary>
        /// This string object is the lock target for the Data getter and setter. Reads and writes
        /// through that property are serialized, but direct use of the public data field does not
        /// take the lock.
        /// </summary>
        private static String dataKey = "dataKey";
        public static DataSettings data;
        public static DataSettings Data
        {
            get
            {
                lock (dataKey)
                {
                    return data;
                }
            }
            set
            {
                lock (dataKey)
                {
                    data = value;
                }
            }
        }
        /// <summary>
        /// The four collections are emptied before the reference is dropped, so any other holder of
        /// the same DataSettings object sees them empty too. Engine is replaced rather than nulled,
        /// so it stays usable after disposal.
        /// </summary>
        public static void Dispose()
        {
            Form = null;
            Script = null;
            if (data != null)
            {
                data.Animations.Clear();
                data.Attributes.Clear();
                data.GearTypes.Clear();
                data.States.Clear();
                data = null;
            }
            Engine = new EngineSettings();
        }
        /// <summary>
        /// path is a folder, and each file name is appended after a backslash, so "Proj" opens
        /// "Proj\\Window.dat". If Window.dat or Scripting.dat is missing, File.Open throws and the
        /// later files are not read. If Data.dat is absent, Data keeps its previous value.
        /// </summary>
        public static void Load(String path)
        {
            // FileShare.ReadWrite lets other handles keep the file open for writing while it is
            // read here.
            using (Stream stream = File.Open(path + "\\Window.dat", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                BinaryFormatter bin = new BinaryFormatter();
                Form = (FormSettings)bin.Deserialize(stream);
                stream.Close();
                stream.Dispose();
            }
            using (Stream stream = File.Open(path + "\\Scripting.dat", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                BinaryFormatter bin = new BinaryFormatter();
                Script = (ScriptSettings)bin.Deserialize(stream);
                stream.Close();
                stream.Dispose();
            }
            if (File.Exists(path + "\\Data.dat") == true)
            {
                using (Stream stream = File.Open(path + "\\Data.dat", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    BinaryFormatter bin = new BinaryFormatter();
                    // Assigning through the property means this write takes the lock.
                    Data = (DataSettings)bin.Deserialize(stream);
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
        /// <summary>
        /// Form must already be set by Load. The window is created at the origin using
        /// Form.StartPosition, and then each form property is copied onto it. Icon is later set
        /// from Form.Icon in place of the icon passed to CreateWindow.
        /// </summary>
        public static void SetWindow(Framework engineFramework,Icon icon)
        {
            engineFramework.CreateWindow(icon, null, 0, 0, Form.StartPosition);
            engineFramework.WindowForm.Text = Form.Text;
            engineFramework.WindowForm.Icon = Form.Icon;
            engineFramework.WindowForm.RightToLeft = Form.RightToLeft;
            engineFramework.WindowForm.Text = Form.Text;
            engineFramework.WindowForm.MaximumSize = Form.MaximumSize;
            engineFramework.WindowForm.MinimumSize = Form.MinimumSize;
            engineFramework.WindowForm.Size = Form.Size;
            engineFramework.WindowForm.ControlBox = Form.ControlBox;
            engineFramework.WindowForm.Icon = Form.Icon;
            engineFramework.WindowForm.MaximizeBox = Form.MaximizeBox;
            engineFramework.WindowForm.MinimizeBox = Form.MinimizeBox;
            engineFramework.WindowForm.Opacity = Form.Opacity;
            engineFramework.WindowForm.ShowIcon = Form.ShowIcon;
            engineFramework.WindowForm.ShowInTaskbar = Form.ShowInTaskbar;
            engineFramework.WindowForm.SizeGripStyle = Form.SizeGripStyle;
            engineFramework.WindowForm.TopMost = Form.TopMost;
        }
        /// <summary>
        /// Game.dat is read from the executable's startup folder, not from the folder given to
        /// Load. Only the listed version, update and runtime fields of the shared Engine are
        /// overwritten, and its other fields keep their values.
        /// </summary>
        public static void LoadGameData()
        {
            FileProject fileproject = new FileProject();
            fileproject.Read(Application.StartupPath + "\\Game.dat");
            Engine.ProjectVersion=fileproject.Version;
            Engine.ForceUpdate=fileproject.ForceUpdate;
            Engine.UpdateMessage=fileproject.UpdateMessage;
            Engine.UpdatePath=fileproject.UpdatePath;
            Engine.VersionScript=fileproject.VersionScript;
            Engine.UpdateMessageTitle=fileproject.UpdateMessageTitle;
            Engine.FPS=fileproject.FPS;
            Engine.RunMinimized=fileproject.RunMinimized;
            Engine.UpdateNotesPath=fileproject.UpdateNotesPath;
            Engine.UpdateRunArguments=fileproject.UpdateRunArguments;
            Engine.UpdateRestart=fileproject.UpdateRestart;
            Engine.UpdateNotesShowAfterInstall=fileproject.UpdateNotesShowAfterInstall;
            fileproject = null;
        }
    }
}
