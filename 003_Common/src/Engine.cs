using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Common.Class;
using Common.Class._3D;
using Common.Class.EditorClasses;
using Common.UI;

namespace Common
{
    /// <summary>
    /// The engine's live objects and state, shared by the program, the GUI, the board and the
    /// scripts. Everything here exists from the start; the device-bound parts (the sprites, the
    /// scene's resources) are made when the framework's device is reset.
    /// </summary>
    public static class Engine
    {
        public enum State { Editor, GUI, Loading, Delay, Inplay, Run = Inplay }

        public enum GameType { World, GameBegin }

        public static State CurrentState = State.Delay;
        public static GameType CurrentGameType = GameType.World;

        public static Framework Framework { get; set; }
        public static Scripting Scripting { get; } = new Scripting();
        public static UIScripted Interface { get; } = new UIScripted();
        /// <summary>The same object as Interface.</summary>
        public static UIScripted UI { get { return Interface; } }
        public static ScriptedEngine Scripted { get; } = new ScriptedEngine();
        public static Internet Internet { get; } = new Internet();
        public static Licence Licence { get; } = new Licence();
        public static ScriptedLanguage Language { get; } = new ScriptedLanguage();
        public static Input Input { get; } = new Input();
        public static InputX InputX { get; } = new InputX();
        public static SoundPlayer Sound { get; } = new SoundPlayer();
        public static MusicPlayer Music { get; } = new MusicPlayer();
        public static TcpServer TcpServer { get; } = new TcpServer();
        public static Connection TcpClient { get; } = new Connection();
        public static FtpClient FtpClient { get; } = new FtpClient();
        public static GameBoard GameBoard { get; } = new GameBoard();
        public static Sence Sence { get; } = new Sence();
        public static MapProperties MapProperties { get; } = new MapProperties();
        public static Collision Collision { get; } = new Collision();

        /// <summary>The sprites of the 2D world, made on each device reset.</summary>
        public static Sprite batchSprite, skyboxSprite;
        public static SurfaceDescription SurfaceDescription;

        public static string MapName = "";
        public static string ProjectName = "";
        /// <summary>The game's Media folder, ending with a separator.</summary>
        public static string ProjectPathMediaSafe = Path.Combine(Application.StartupPath, "Media") + Path.DirectorySeparatorChar;
        /// <summary>Set while a map loads, so the player's input waits.</summary>
        public static bool PauseInput;

        static bool inScene;

        /// <summary>Clears the back buffer to the colour and begins the frame's scene.</summary>
        public static void BeginScene(Color color)
        {
            Framework.Device.Clear(ClearFlags.Target, color, 1.0f, 0);
            Framework.Device.BeginScene();
            inScene = true;
        }

        /// <summary>Draws the 2D world: the board with the batch sprite, then the game's dialogs over it.</summary>
        public static void Draw(float elapsedTime)
        {
            batchSprite.Begin(SpriteFlags.AlphaBlend);
            GameBoard.Draw(batchSprite, elapsedTime);
            batchSprite.End();
            Interface.Draw(elapsedTime);
        }

        /// <summary>Ends the frame's scene, if one was begun.</summary>
        public static void EndScene()
        {
            if (inScene)
            {
                inScene = false;
                Framework.Device.EndScene();
            }
        }

        /// <summary>Lets go of what the engine holds when the framework goes.</summary>
        public static void Dispose()
        {
            if (batchSprite != null) batchSprite.Dispose();
            if (skyboxSprite != null) skyboxSprite.Dispose();
            batchSprite = skyboxSprite = null;
            Music.Stop();
        }
    }
}
