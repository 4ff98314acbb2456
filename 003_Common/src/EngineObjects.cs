using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.Class;
using Common.Class.EditorClasses;

namespace Common
{
    /// <summary>
    /// The Lua "Engine" object: the game window's size, the update and a message box.
    /// </summary>
    public class ScriptedEngine : ScriptedClass
    {
        public int GetWindowWidth()
        {
            return Engine.Framework.Window.ClientSize.Width;
        }

        public int GetWindowHeight()
        {
            return Engine.Framework.Window.ClientSize.Height;
        }

        /// <summary>
        /// Downloads and runs the update in FrmUpdate; true when it went through, and the caller
        /// then ends the game.
        /// </summary>
        public bool RunUpdate(string url, string appName, Icon icon, string args, bool restart, string notes, bool notesOpen, bool notesAfterInstall)
        {
            using (FrmUpdate update = new FrmUpdate(url, appName, icon, args, restart, notes, notesOpen, notesAfterInstall))
            {
                return update.ShowDialog() == DialogResult.OK;
            }
        }

        /// <summary>Shows a message to the player (Lua MessageBox.Show).</summary>
        public void MessageBox(string text, string caption)
        {
            System.Windows.Forms.MessageBox.Show(text, caption);
        }
    }

    /// <summary>The Lua "Network" object.</summary>
    public class Internet : ScriptedClass
    {
        /// <summary>The text of a web file; "" on any failure.</summary>
        public string HTTPFileToString(string encoding, string url, int timeout)
        {
            return LEIO.Files.WebFileToString(encoding, url, timeout);
        }
    }

    /// <summary>The Lua "Input" object and the mouse as the game sees it.</summary>
    public class Input : ScriptedClass
    {
        /// <summary>The pointer over the game window, in pixels.</summary>
        public class MouseState
        {
            public Point Location;
        }

        public static readonly MouseState Mouse = new MouseState();

        /// <summary>While set, mouse presses do not reach the 3D scene.</summary>
        public bool GameMousePause { get; set; }
    }

    /// <summary>The keyboard as an immediate state of the keys held in the game window.</summary>
    public class InputX
    {
        public Microsoft.DirectX.DirectInput.KeyboardState ReadImmediateData()
        {
            List<Microsoft.DirectX.DirectInput.Key> keys = new List<Microsoft.DirectX.DirectInput.Key>();
            foreach (Keys key in NativeMethods.KeysDown())
            {
                Microsoft.DirectX.DirectInput.Key k;
                switch (key)
                {
                    case Keys.Up: keys.Add(Microsoft.DirectX.DirectInput.Key.UpArrow); break;
                    case Keys.Down: keys.Add(Microsoft.DirectX.DirectInput.Key.DownArrow); break;
                    case Keys.Left: keys.Add(Microsoft.DirectX.DirectInput.Key.LeftArrow); break;
                    case Keys.Right: keys.Add(Microsoft.DirectX.DirectInput.Key.RightArrow); break;
                    default:
                        if (Enum.TryParse(key.ToString(), out k)) keys.Add(k);
                        break;
                }
            }
            return new Microsoft.DirectX.DirectInput.KeyboardState(keys);
        }
    }

    /// <summary>The Lua "Language" object over the engine's one language table.</summary>
    public class ScriptedLanguage : ScriptedClass
    {
        public Language.Lang lang { get { return Setting.App.Lang; } }

        /// <summary>The translation of the key, or the key itself.</summary>
        public string GetString(string key)
        {
            return lang.GetString(key);
        }
    }

    /// <summary>
    /// The engine's sound effects: 16-bit PCM WAV files from the game's Sound folder. A sound
    /// asked for (from any thread) starts at the next frame's Update.
    /// </summary>
    public class SoundPlayer
    {
        readonly Queue<string> queued = new Queue<string>();

        /// <summary>The file that played last.</summary>
        public string LastPlayed { get; private set; }

        /// <summary>Drops the sounds asked for before the engine started.</summary>
        public void Init()
        {
            lock (queued) queued.Clear();
        }

        public void PlayFromFile(string file)
        {
            lock (queued) queued.Enqueue(file);
        }

        public void Update()
        {
            string file;
            while (true)
            {
                lock (queued)
                {
                    if (queued.Count == 0) return;
                    file = queued.Dequeue();
                }
                try
                {
                    // A player per sound: each loads its own file and plays alongside the others.
                    System.Media.SoundPlayer player = new System.Media.SoundPlayer(SoundResources.Pack.PathOf(file));
                    player.Load();
                    player.Play();
                    LastPlayed = file;
                }
                catch (Exception ex)
                {
                    LEError.Catch.Error("The sound [" + file + "] cannot be played. " + ex.Message, ex, false);
                }
            }
        }
    }

    /// <summary>
    /// The engine's music: one WAV file from the game's Sound folder, looped.
    /// </summary>
    public class MusicPlayer
    {
        System.Media.SoundPlayer player;

        /// <summary>When set, a map's music starts as the map loads.</summary>
        public bool AutoPlay;

        /// <summary>The file playing, or null.</summary>
        public string Playing { get; private set; }

        public void Init()
        {
            player = new System.Media.SoundPlayer();
        }

        public void Play(string file)
        {
            player.SoundLocation = SoundResources.Pack.PathOf(file);
            player.Load();
            player.PlayLooping();
            Playing = file;
        }

        public void Stop()
        {
            if (player != null) player.Stop();
            Playing = null;
        }
    }

    /// <summary>The Lua "TcpServer" object; no file names a member of it.</summary>
    public class TcpServer : ScriptedClass
    {
    }

    /// <summary>The Lua "FtpClient" object; no file names a member of it.</summary>
    public class FtpClient : ScriptedClass
    {
    }
}
