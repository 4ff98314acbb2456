/*
 * Runs the sample game with update settings pointing at a LocalHttp server and checks what the
 * start-up update check shows and does. MakeGame rewrites Game.dat after its first nine lines. The
 * Player object answers the update dialogs from a timer thread and records their texts, and the
 * update program, compiled once, proves it ran by writing its arguments to updated.txt.
 * OnRequestThread hooks each request to the test server so Windows Forms completions reach a live
 * control on Mono. The last test calls Updater.Check directly on an STA thread and expects the
 * same results as the engine runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common.Class;
using Common.Class.EditorClasses;
using Common.Class.EditorClasses.DataObject;
using Common.Setting;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update check at start, with the game's version file, notes and update program served on
    /// 127.0.0.1. The game is 1.0.0.0; the server offers 2.0.0.0.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>The update program: it writes its arguments into the file named first.</summary>
        static readonly byte[] Program = Compile("class U { static void Main(string[] a) { System.Threading.Thread.Sleep(300); System.IO.File.WriteAllText(a[0], string.Join(\" \", a)); } }");

        readonly LocalHttp web = new LocalHttp().With("/version.txt", "2.0.0.0\r\n").With("/same.txt", "1.0.0.0").With("/notes.txt", "Fixed the bridge.");
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a new name here and a file left
        /// in the temp folder by an earlier test cannot pass the existence checks.
        /// </summary>
        readonly string update = "update" + Guid.NewGuid().ToString("N") + ".exe";
        readonly string updated = Path.Combine(EngineRun.Folder, "updated.txt");
        readonly OnRequestThread onRequestThread = new OnRequestThread();

        public UpdateTests()
        {
            web.With("/" + update, Program);
            // Nothing removes this registration, so Dispose switches it off through Active
            // instead.
            WebRequest.RegisterPrefix(web.Url("/"), onRequestThread);
            // The update program writes this file, so deleting it first makes its presence proof
            // of this test's run.
            File.Delete(updated);
        }

        /// <summary>
        /// Mono posts the Windows Forms completions of every thread (here the download's) to one
        /// control, made by the first thread that used Windows Forms, and each engine run has a
        /// thread that ends with it: a request to the test's server, made on the thread that checks
        /// for updates, gives that control to that thread.
        /// </summary>
        sealed class OnRequestThread : IWebRequestCreate
        {
            /// <summary>
            /// This is null where the runtime has no such private field, and Create then only makes
            /// the request.
            /// </summary>
            static readonly FieldInfo control = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            public bool Active = true;

            public WebRequest Create(Uri uri)
            {
                if (Active && control != null)
                {
                    Control invoke = new Control();
                    invoke.CreateControl();
                    control.SetValue(null, invoke);
                }
                return WebRequest.CreateHttp(uri);
            }
        }

        public void Dispose()
        {
            onRequestThread.Active = false;
            web.Dispose();
            File.Delete(Path.Combine(Path.GetTempPath(), update));
        }

        static byte[] Compile(string source)
        {
            string exe = Path.Combine(Path.GetTempPath(), "u" + Guid.NewGuid().ToString("N") + ".exe");
            // GenerateExecutable makes an .exe with a Main. The bytes are read and the file
            // deleted, so only the served copy remains.
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, source);
            Assert.Empty(result.Errors);
            byte[] bytes = File.ReadAllBytes(exe);
            File.Delete(exe);
            return bytes;
        }

        /// <summary>The sample game (its start script writes started.txt) with these update settings.</summary>
        void MakeGame(string version, bool force, string updatePath, string notes = "/notes.txt")
        {
            EngineRun.MakeGame("local f = io.open(\"started.txt\", \"w\") f:write(\"started\") f:close()\n");
            string dat = Path.Combine(EngineRun.Folder, "Game.dat");
            // The first nine lines of the sample's Game.dat are kept. The rest becomes the force
            // flag, the question with its [name] and [version] places, the update and version
            // URLs, the title, further settings, the notes URL and the update program's arguments.
            // Those arguments make a[0] the quoted path of updated.txt, so the program writes
            // "<path> now" there.
            File.WriteAllLines(dat, File.ReadAllLines(dat).Take(9).Concat(new[] {
                force.ToString(), "[name] [version] is out. Update now?", web.Url(updatePath), web.Url(version),
                "Update [name] to [version]", "30", "False", web.Url(notes), "\"" + updated + "\" now", "False", "True" }));
        }

        bool Started { get { return File.Exists(Path.Combine(EngineRun.Folder, "started.txt")); } }

        /// <summary>
        /// Answers the update dialogs as the player would, from a thread of its own: records what
        /// each dialog shows, opens the notes and answers the question, closes the notes.
        /// </summary>
        sealed class Player : IDisposable
        {
            public readonly List<string> Seen = new List<string>();
            readonly HashSet<Form> answered = new HashSet<Form>();
            readonly System.Threading.Timer timer;
            /// <summary>Set: what the player does to the download window as the download starts.</summary>
            public Action<Form> StopDownload;

            public Player(DialogResult answer)
            {
                // Timer callbacks run on pool threads and may overlap, so the lock lets only one
                // look at a time change answered and Seen.
                timer = new System.Threading.Timer(_ => { lock (answered) Look(answer); }, null, 0, 50);
            }

            void Look(DialogResult answer)
            {
                Form[] forms;
                // The open-forms list can change while it is copied from this thread; that throws,
                // and the next tick tries again.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { return; }
                foreach (Form form in forms)
                {
                    // Only the three update forms that have a handle are handled, and answered.Add
                    // lets each form through once.
                    if (!(form is FrmUpdateAsk || form is FrmUpdate || form is FrmUpdateNotes) || !form.IsHandleCreated || !answered.Add(form))
                        continue;
                    Seen.Add(form.GetType().Name + ": " + form.Text + " | " + string.Join(" | ", form.Controls.Cast<Control>().Select(c => c.Text)));
                    if (form is FrmUpdate)
                    {
                        if (StopDownload != null)
                            form.BeginInvoke((Action)(() => StopDownload(form)));
                        continue;
                    }
                    // On the form's thread, the first link is clicked through LinkLabel's
                    // protected OnLinkClicked, then DialogResult is set. The question gets the
                    // given answer and any other form gets OK, which closes the modal form.
                    form.BeginInvoke((Action)(() =>
                    {
                        LinkLabel notes = form.Controls.OfType<LinkLabel>().FirstOrDefault();
                        if (notes != null)
                            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(notes, new object[] { new LinkLabelLinkClickedEventArgs(notes.Links[0]) });
                        form.DialogResult = form is FrmUpdateAsk ? answer : DialogResult.OK;
                    }));
                }
            }

            public void Dispose() { timer.Dispose(); }
        }

        [Fact]
        public void TheSameVersionStartsTheGameWithoutAsking()
        {
            MakeGame("/same.txt", false, "/" + update);
            using (Player player = new Player(DialogResult.Yes))
            {
                Assert.Equal(0, EngineRun.Start(() => Started));
                Assert.Empty(player.Seen);
            }
            Assert.False(File.Exists(updated));
        }

        [Fact]
        public void AnotherVersionAsksWithTheVersionNameAndNotesAndNoStartsTheGame()
        {
            MakeGame("/version.txt", false, "/" + update);
            using (Player player = new Player(DialogResult.No))
            {
                Assert.Equal(0, EngineRun.Start(() => Started));
                Assert.Equal(new[] { "FrmUpdateAsk: Update Sample Game to 2.0.0.0 | Fixed the bridge. | Show Update Notes | Yes | No | Sample Game 2.0.0.0 is out. Update now?" }, player.Seen);
            }
            Assert.True(Started);
            Assert.False(File.Exists(updated));
        }

        [Fact]
        public void YesDownloadsToTempRunsTheUpdateWithItsArgumentsShowsTheNotesAndStopsTheStart()
        {
            MakeGame("/version.txt", false, "/" + update);
            using (Player player = new Player(DialogResult.Yes))
            {
                // The check gives true at once; -1 is the exit code when the update runs instead
                // of the game.
                Assert.Equal(-1, EngineRun.Start(() => true));
                Assert.Equal(3, player.Seen.Count);
                Assert.StartsWith("FrmUpdateAsk: Update Sample Game to 2.0.0.0", player.Seen[0]);
                // The notes the player opened stay open while the update downloads.
                Assert.Contains("FrmUpdate: Sample Game Updating | OK | Fixed the bridge. | Hide Update Notes", player.Seen[1]);
                Assert.Equal("FrmUpdateNotes: Sample Game Update Notes | Fixed the bridge. | OK", player.Seen[2]);
            }
            Assert.Equal(updated + " now", File.ReadAllText(updated));
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), update)));
            Assert.False(Started);
            // The game never starts, so not even the trial notice that started games show appears.
            Assert.Empty(EngineRun.Messages);
        }

        [Fact]
        public void ForceUpdateUpdatesWithoutAskingAndShowsNoEmptyNotes()
        {
            // /no-notes.txt is not served, and the forced update shows only download windows.
            MakeGame("/version.txt", true, "/" + update, "/no-notes.txt");
            using (Player player = new Player(DialogResult.No))
            {
                Assert.Equal(-1, EngineRun.Start(() => true));
                Assert.DoesNotContain(player.Seen, s => !s.StartsWith("FrmUpdate:"));
            }
            Assert.Equal(updated + " now", File.ReadAllText(updated));
        }

        [Fact]
        public void AFailedDownloadShowsItsErrorDeletesTheFileAndStartsTheGame()
        {
            MakeGame("/version.txt", true, "/missing" + update);
            Assert.Equal(0, EngineRun.Start(() => Started));
            // With the download missing, the 404 error is shown first and the game's trial notice
            // second.
            Assert.Contains("404", EngineRun.Messages[0]);
            Assert.Contains("[Trial Version]", EngineRun.Messages[1]);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "missing" + update)));
            Assert.True(Started);
        }

        [Fact]
        public void CancelStopsTheDownloadSoTheGameStartsAndTheUpdateNeverRuns()
        {
            StopTheDownload(form => form.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick());
        }

        [Fact]
        public void ClosingTheDownloadWindowStopsTheDownloadAsCancelDoes()
        {
            // What the window's close button does.
            StopTheDownload(form => form.Close());
        }

        void StopTheDownload(Action<Form> stop)
        {
            // Slows the server by 500 ms so the download is still running when the player stops
            // it.
            web.PauseMs = 500;
            MakeGame("/version.txt", true, "/" + update);
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            using (Player player = new Player(DialogResult.Yes) { StopDownload = stop })
            {
                // Long enough for the whole slow download and the update program to have run.
                Assert.Equal(0, EngineRun.Start(() => Started && watch.ElapsedMilliseconds > 7000));
                // The update is forced, so the only form seen is the download window.
                Assert.Single(player.Seen);
            }
            Assert.False(File.Exists(updated));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), update)));
            // The only message is the trial notice: a cancel is no error to report.
            Assert.All(EngineRun.Messages, m => Assert.Contains("[Trial Version]", m));
        }

        /// <summary>Updater.Check with the game's settings loaded the engine's way.</summary>
        int Check(string version, bool force, DialogResult answer, List<string> seen)
        {
            MakeGame(version, force, "/" + update);
            ProjectSettings.Load(EngineRun.Folder);
            ProjectSettings.LoadGameData();
            int result = 0;
            using (Player player = new Player(answer))
            {
                // Windows Forms dialogs need a single-threaded apartment, so Check runs on its own
                // STA thread, which is joined before the results are read.
                Thread thread = new Thread(() => result = new Updater().Check());
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                // Only the form type, the text before the first ':', is kept.
                seen.AddRange(player.Seen.Select(s => s.Split(':')[0]));
            }
            return result;
        }

        [Fact]
        public void UpdaterCheckGivesTheSameResults()
        {
            List<string> seen = new List<string>();
            Assert.Equal(0, Check("/same.txt", false, DialogResult.Yes, seen));
            Assert.Equal(0, Check("/version.txt", false, DialogResult.No, seen));
            Assert.Equal(new[] { "FrmUpdateAsk" }, seen);
            Assert.False(File.Exists(updated));

            // Yes gives -1 and runs the program; forcing gives -1 even with No, and without the
            // question.
            Assert.Equal(-1, Check("/version.txt", false, DialogResult.Yes, seen));
            Assert.Equal(updated + " now", File.ReadAllText(updated));
            File.Delete(updated);
            seen.Clear();
            Assert.Equal(-1, Check("/version.txt", true, DialogResult.No, seen));
            Assert.Equal(updated + " now", File.ReadAllText(updated));
            Assert.DoesNotContain("FrmUpdateAsk", seen);
        }
    }
}
