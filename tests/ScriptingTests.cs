/*
 * Runs the engine once for the whole test class. ScriptingRun prepares files, a local web server,
 * a compiled plugin, a licence file, a language table, scene and board objects and a loopback TCP
 * connection. It then starts a game whose start script exercises each Lua object and writes
 * key=value lines to result.txt. The poll during the run samples the window, back buffer, music
 * and dialogs; afterwards the lines are parsed into Result and the error log is kept in Errors.
 * ScriptingTests receives this single fixture through xUnit's IClassFixture and only reads what it
 * recorded, and Dispose removes what the run added to the static engine.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common;
using Common.Class;
using Common.Class._3D;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One run of the engine whose start script registers "All", calls one method of each Lua
    /// object and writes what each gave to result.txt as key=value lines; then a packed script
    /// fails and the start script ends with an error.
    /// </summary>
    public sealed class ScriptingRun : IDisposable
    {
        /// <summary>
        /// Each put adds one key=value line, but the file is written only after every call. An
        /// error that stops the script before then leaves no result file, and the poll keeps
        /// waiting. bad.lua is expected to fail while the script goes on, and the final ThrowError
        /// comes after the write.
        /// </summary>
        const string Script = @"
local r = {}
local function put(k, v) r[#r + 1] = k .. '=' .. tostring(v) end
Scripting_RegisterClass('All')
local music = Music
Scripting_RegisterClass('All')
put('again', music == Music)
local missing = ''
for _, n in ipairs({'Actors', 'Camera', 'Color', 'Engine', 'Events', 'FtpClient', 'Gameboard', 'Input', 'Items', 'Language', 'Licence', 'Lights',
    'Music', 'Network', 'Objects3D', 'Player', 'Sound', 'TcpClient', 'TcpServer', 'UI', 'VideoSettings', 'Window', 'MessageBox', 'Scripting'}) do
  if type(_G[n]) ~= 'table' then missing = missing .. n .. ' ' end
end
put('missing', missing)
put('width', Engine.GetWindowWidth()) put('height', Engine.GetWindowHeight())
put('net', Network.HTTPFileToString('utf8', '$URL', 5000))
put('netfail', Network.HTTPFileToString('utf8', 'http://127.0.0.1:1/none', 2000))
Music.Play('beep.wav')
for i = 1, 4 do Sound.Play('beep.wav') end Sound.Play('nosuch.wav')
put('licence', tostring(Licence.Check('T5')) .. ' ' .. tostring(Licence.Register('T5', 'someone@example.com', 'code')))
Gameboard.Create(16, 40, 30, 2)
Player.SetLocation(64, 96)
put('player', Player.get_Layer() .. ' ' .. Player.get_State())
Actors.Refresh(1, 2) Items.Refresh(1, 2)
Events.FromString('door|0|{X=0, Y=0}|{Width=32, Height=32}|1|Hello there||False||False||0|0|False|False|0|0||-1|Note|]')
put('event', Events.GetID('door'))
Events.Do(0, false, 0, false)
Camera.Goto(100, 50)
local box = Objects3D.GetID('box')
Objects3D.SetLocation(box, 1, 2, 3)
put('o3d', Objects3D.GetLocation(box))
put('video', VideoSettings.GetResolutionWidth())
put('language', Language.GetString('@Hello'))
local camera = Camera.ToString() Camera.FromString('1┴0┴4┴5┴6┴7') put('camera', Camera.ToString()) Camera.FromString(camera)
put('door', Language.GetString('@Door')) put('literal', Language.GetString('Jürgen'))
Input.set_GameMousePause(true)
UI.AddDialog('scripted', 10, 10, 200, 100, false, -1, -1, -1, -1, 20, -16777216, 'Scripted', -1, false, true, true, true, false, 'Arial', 12, false, false)
TcpClient.Send('hello') TcpClient.GetData() put('tcp', TcpClient.get_Data())
Scripting_RegisterClass('extra.lua') put('extra', EXTRA)
Scripting_RegisterFunction('Shop.dll', 'Shop', 'Price', 'ShopPrice') put('plugin', ShopPrice(4))
Scripting_RegisterClass('outside.lua') put('outside', type(OutsidePrice))
local ok, e = pcall(Scripting.ThrowError, 'boom') put('throw', tostring(ok) .. ' ' .. e)
Scripting_UnregisterClass('All') put('unregistered', type(Music) .. ' ' .. type(UI))
Scripting_RegisterClass('All') put('registered', type(Music) .. ' ' .. type(UI))
Scripting_RegisterClass('bad.lua') put('continued', 'yes')
local f = io.open('result.txt', 'w') f:write(table.concat(r, '\n')) f:close()
Scripting_ThrowError('boom at end')
";
        public readonly Dictionary<string, string> Result = new Dictionary<string, string>();
        /// <summary>
        /// Lives in the user's documents folder, outside the game folder, so Dispose deletes it.
        /// </summary>
        public readonly string Licence = Path.Combine(Common.Setting.FileLocations.MyDocuments, "T5User.dat");
        public readonly int Code;
        public string Errors, TcpReceived, MusicPlaying;
        public Size Client, BackBuffer;
        public bool DialogShown;
        /// <summary>
        /// Placed on the board before the run so Actors.Refresh(1, 2) can be seen: the actor at
        /// (10,20) ends at (20,40) and the item at (5,6) at (10,12).
        /// </summary>
        public readonly Actor Actor = new Actor { Location = new PointF(10, 20) };
        public readonly BoardObject Item = new BoardObject { Location = new PointF(5, 6) };

        public ScriptingRun()
        {
            using (LocalHttp http = new LocalHttp().With("/hello.txt", "Grüße aus Köln"))
            {
                // $URL becomes the address of the server's /hello.txt; the server lives only for
                // the run, inside this using.
                EngineRun.MakeGame(Script.Replace("$URL", http.Url("/hello.txt")));
                string folder = EngineRun.Folder;
                // Scripts are stored encrypted with CryptorEngine, the form
                // Scripting_RegisterClass loads by name.
                File.WriteAllText(Path.Combine(folder, "Scripts", "extra.lua"), CryptorEngine.Encrypt("EXTRA = 'loaded'", true));
                File.WriteAllText(Path.Combine(folder, "Scripts", "bad.lua"), CryptorEngine.Encrypt("Objects3D.GetName(99)", true));
                File.WriteAllText(Path.Combine(folder, "Scripts", "outside.lua"), CryptorEngine.Encrypt("Scripting_RegisterFunction('../Outside.dll', 'Shop', 'Price', 'OutsidePrice')", true));
                // The plugin is compiled into Scripts, where RegisterFunction may bind it;
                // Price(4) gives 4 * 3 = 12.
                CompilerResults plugin = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters { OutputAssembly = Path.Combine(folder, "Scripts", "Shop.dll") },
                    "namespace Plugins { public class Shop { public int Price(int n) { return n * 3; } } }");
                Assert.False(plugin.Errors.HasErrors);
                // The same assembly one folder up is what outside.lua names with ../, which must
                // be refused.
                File.Copy(Path.Combine(folder, "Scripts", "Shop.dll"), Path.Combine(folder, "Outside.dll"), true);
                writeWav(Path.Combine(folder, "Sound", "beep.wav"));
                // A licence file of one line: no code to check.
                File.WriteAllText(Licence, CryptorEngine.Encrypt("someone@example.com\r\n", true));
                Directory.CreateDirectory(Path.Combine(folder, "Language"));
                File.WriteAllText(Path.Combine(folder, "Language", "de.xml"), "<Language><L name=\"@Hello\">Hallo</L><L name=\"@Door\">Die Tür ist zu</L></Language>");
                Common.Setting.App.Lang.ReadValues(Path.Combine(folder, "Language"), "de");
                Engine.Sence.Objects.Add(new Object3D("box", ""));
                Engine.GameBoard.Actors.Actor.Add(Actor);
                Engine.GameBoard.Items.Item.Add(Item);

                // Port 0 lets the system choose a free port, and the engine's socket connects to
                // whatever LocalEndpoint reports.
                TcpListener server = new TcpListener(IPAddress.Loopback, 0);
                server.Start();
                Engine.TcpClient.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Engine.TcpClient.Socket.Connect((IPEndPoint)server.LocalEndpoint);
                new Thread(() =>
                {
                    using (System.Net.Sockets.TcpClient client = server.AcceptTcpClient())
                    {
                        byte[] buffer = new byte[100];
                        TcpReceived = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, 100));
                        client.GetStream().Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
                        // Holding the connection open after "pong" gives the script time to read
                        // it before the server side closes.
                        Thread.Sleep(2000);
                    }
                }) { IsBackground = true }.Start();

                string result = Path.Combine(folder, "result.txt");
                // Each poll overwrites these samples, so they hold the values from the last check
                // before the run ended. The run stops once result.txt exists and more than five
                // frames have been presented.
                Code = EngineRun.Start(() =>
                {
                    MusicPlaying = Engine.Music.Playing;
                    Client = Engine.Framework.Window.ClientSize;
                    BackBuffer = new Size(Engine.Framework.DeviceSettings.presentParams.BackBufferWidth, Engine.Framework.DeviceSettings.presentParams.BackBufferHeight);
                    DialogShown = Engine.Interface.Dialogs.Any(d => d.CaptionText == "Scripted");
                    return File.Exists(result) && Engine.Framework.Device.PresentCount > 5;
                });
                server.Stop();
                // Each line splits at its first '=', so a value may itself contain '='.
                foreach (string line in File.ReadAllLines(result))
                    Result[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                Errors = EngineRun.Errors();
            }
        }

        /// <summary>
        /// Writes a standard PCM WAV. The RIFF size is 36 header bytes plus 1600 data bytes, and a
        /// 16-byte fmt chunk sets one channel at 8000 Hz, 16 bits and 16000 bytes per second. Then
        /// come 800 samples of 2 bytes each.
        /// </summary>
        static void writeWav(string file)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 1600); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(1600);
                // i % 20 * 1000 repeats 0 to 19000 every 20 samples, a 400 Hz sawtooth at 8000
                // samples a second.
                for (int i = 0; i < 800; i++) w.Write((short)(i % 20 * 1000));
            }
        }

        public void Dispose()
        {
            // The engine is static: put back what this run added for the next one.
            Engine.Interface.Dialogs.Clear();
            Engine.Sence.Objects.Object.Clear();
            Engine.GameBoard.Actors.Actor.Clear();
            Engine.GameBoard.Items.Item.Clear();
            Engine.Input.GameMousePause = false;
            // A new Lang drops the German table read from de.xml.
            Common.Setting.App.Lang = new Language.Lang();
            File.Delete(Licence);
            File.Delete(Path.Combine(EngineRun.Folder, "Outside.dll"));
        }
    }

    /// <summary>
    /// xUnit builds one ScriptingRun for all the tests here and passes it to each instance, so the
    /// engine runs only once.
    /// </summary>
    public class ScriptingTests : IClassFixture<ScriptingRun>
    {
        readonly ScriptingRun run;

        public ScriptingTests(ScriptingRun run) { this.run = run; }

        [Fact]
        public void AllRegistersEveryObjectAndARepeatKeepsThem()
        {
            Assert.Equal("", run.Result["missing"]);
            Assert.Equal("true", run.Result["again"]);
        }

        [Fact]
        public void UnregisterClassRemovesTheClassesAndAllBringsThemBack()
        {
            Assert.Equal("nil nil", run.Result["unregistered"]);
            Assert.Equal("table table", run.Result["registered"]);
        }

        [Fact]
        public void APackedLuaFileRunsByName() { Assert.Equal("loaded", run.Result["extra"]); }

        [Fact]
        public void RegisterFunctionBindsAPluginMethodFromTheScriptsFolder() { Assert.Equal("12", run.Result["plugin"]); }

        [Fact]
        public void RegisterFunctionRefusesAnAssemblyOutsideTheScriptsFolder()
        {
            Assert.Equal("nil", run.Result["outside"]);
            // Assert.Single also checks that the error is reported once rather than repeated.
            Assert.Single(run.Errors.Split('\n'), l => l.Contains("Lua script error in (outside.lua). The assembly is not in the scripts folder: ../Outside.dll"));
        }

        [Fact]
        public void ThrowErrorGivesPcallItsText() { Assert.Equal("false boom", run.Result["throw"]); }

        [Fact]
        public void ErrorsAreReportedOnceWithScriptAndMessageAndTheEngineRunsOn()
        {
            Assert.Single(run.Errors.Split('\n'), l => l.Contains("Lua script error in (bad.lua). Index was out of range"));
            Assert.Single(run.Errors.Split('\n'), l => l.Contains("Lua script error in (Start.vlua)") && l.Contains("boom at end"));
            Assert.Equal("yes", run.Result["continued"]);
            // The errors in bad.lua and at the end of Start.vlua still leave an exit code of 0.
            Assert.Equal(0, run.Code);
        }

        [Fact]
        public void EngineGivesTheGameWindowsSize()
        {
            // Compared with the client size sampled on the last poll.
            Assert.Equal(run.Client.Width + " " + run.Client.Height, run.Result["width"] + " " + run.Result["height"]);
        }

        [Fact]
        public void NetworkReadsAWebFileAndGivesEmptyOnFailure()
        {
            Assert.Equal("Grüße aus Köln", run.Result["net"]);
            Assert.Equal("", run.Result["netfail"]);
        }

        [Fact]
        public void MusicPlaysThroughTheEnginesPlayer() { Assert.Equal("beep.wav", run.MusicPlaying); }

        [Fact]
        public void SoundPlaysThroughTheEnginesPlayer() { Assert.Equal("beep.wav", Engine.Sound.LastPlayed); }

        [Fact]
        public void AMissingSoundQueuedBehindOthersIsReportedAndTheGameRunsOn()
        {
            Assert.Contains("The sound [nosuch.wav] cannot be played", run.Errors);
            Assert.Equal(0, run.Code);
        }

        [Fact]
        public void TextBetweenScriptsAndTheEngineKeepsItsCharacters()
        {
            // The ┴ separators, the ü of the translated text and a literal with no table entry
            // must all cross between Lua and C# unchanged; the literal comes back as given.
            Assert.Equal("1┴0┴4┴5┴6┴7", run.Result["camera"]);
            Assert.Equal("Die Tür ist zu", run.Result["door"]);
            Assert.Equal("Jürgen", run.Result["literal"]);
        }

        [Fact]
        public void LicenceIsRefusedAndItsFileRemoved()
        {
            // Check and Register both give false for the one-line licence file, and the file is
            // gone afterwards.
            Assert.Equal("false false", run.Result["licence"]);
            Assert.False(File.Exists(run.Licence));
        }

        [Fact]
        public void GameboardPlayerActorsAndItemsAreTheEnginesBoard()
        {
            Assert.Equal(new Size(40, 30), Engine.GameBoard.Size);
            Assert.Equal(16, Engine.GameBoard.TileSize);
            Assert.Equal("1 Default", run.Result["player"]);
            Assert.Equal(new PointF(64, 96), Engine.GameBoard.Player.location);
            Assert.Equal(new PointF(20, 40), run.Actor.Location);
            Assert.Equal(new PointF(10, 12), run.Item.Location);
        }

        [Fact]
        public void EventsDoShowsTheEventsMessage()
        {
            Assert.Equal("0", run.Result["event"]);
            Assert.Contains("Hello there", EngineRun.Messages);
        }

        [Fact]
        public void CameraMovesThePlayScreen()
        {
            // Goto centres the view: for the point (100, 50), the upper left is that point minus
            // half of each back-buffer side.
            Assert.Equal(new PointF(100 - run.BackBuffer.Width / 2, 50 - run.BackBuffer.Height / 2), PlayScreen.UpperLeft);
        }

        [Fact]
        public void Objects3DMovesTheScenesObject()
        {
            Assert.Equal("1,2,3", run.Result["o3d"]);
            // box was added before the run, so it is Object[0].
            Assert.Equal(new Microsoft.Xna.Framework.Vector3(1, 2, 3), Engine.Sence.Objects.Object[0].Location);
        }

        [Fact]
        public void VideoSettingsReadsTheDevicesSettings() { Assert.Equal(run.BackBuffer.Width.ToString(), run.Result["video"]); }

        [Fact]
        public void LanguageTranslatesWithTheEnginesTable() { Assert.Equal("Hallo", run.Result["language"]); }

        [Fact]
        public void InputPausesTheGameMouse() { Assert.True(Engine.Input.GameMousePause); }

        [Fact]
        public void UIIsTheEnginesInterface() { Assert.True(run.DialogShown); }

        [Fact]
        public void TcpClientIsTheEnginesConnection()
        {
            Assert.Equal("hello", run.TcpReceived);
            // The server thread records what the script sent, and the script reads back the
            // server's "pong".
            Assert.Equal("pong", run.Result["tcp"]);
        }
    }
}
