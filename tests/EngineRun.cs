using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common;
using DRALETEC;
using Xunit;

// The engine is one static whole per process, and Windows Forms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method the runtime runs when the assembly loads (not in .NET Framework 4.8).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    /// <summary>
    /// Runs the engine program (FrmMain.Main) in the test's folder the way a player starts it,
    /// answering its message boxes with OK and closing its window once the test is done.
    /// </summary>
    public static class EngineRun
    {
        public static string Folder { get { return Application.StartupPath; } }

        /// <summary>
        /// Before any test, Windows Forms starts on a thread of its own. Mono posts the quit of
        /// the engine's Application.ExitThread, called once its loop has ended, to the first thread
        /// that used Windows Forms; were that the tests' thread, the quits would pile up there
        /// and each would close at once the next dialog a test shows on it.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void StartWindowsFormsElsewhere()
        {
            Thread thread = new Thread(() => new Control().CreateControl());
            thread.Start();
            thread.Join();
        }

        /// <summary>The texts of the message boxes the run showed, in order.</summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>Writes a game with this start script into the test's folder.</summary>
        public static void MakeGame(string startScript)
        {
            foreach (string file in new[] { "Errors.log", "started.txt", "result.txt" })
                File.Delete(Path.Combine(Folder, file));
            GameMaker.Program.Write(Folder, "Start.vlua", startScript);
            // Each run starts with a fresh Lua state and player, as a new process would.
            Engine.Scripting.Clear();
            Engine.Scripting.Lua = null;
            Engine.GameBoard.Player = new Player();
        }

        /// <summary>
        /// Starts the engine (FrmMain.Main, or the entry point given); once the window shows and
        /// done() holds (or after the timeout), the window is closed the way the player closes it.
        /// Returns the program's exit code.
        /// </summary>
        public static int Start(Func<bool> done, int timeoutMs = 30000, MethodInfo main = null)
        {
            // A thread of its own: the engine ends its message loop for the thread it ran on.
            int code = 0;
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try { code = run(done, timeoutMs, main ?? typeof(FrmMain).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)); }
                catch (Exception ex) { failure = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null) throw failure;
            return code;
        }

        static int run(Func<bool> done, int timeoutMs, MethodInfo main)
        {
            Messages.Clear();
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            using (System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 50 })
            {
                watch.Tick += (s, e) =>
                {
                    foreach (Form form in new List<Form>(ApplicationForms()))
                    {
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            Messages.Add(text == null ? form.Text : (string)text.GetValue(form));
                            form.Close();
                        }
                    }
                    Form window = Engine.Framework == null ? null : Engine.Framework.WindowForm;
                    if (window != null && window.Visible && (done() || DateTime.Now > end))
                        window.Close();
                };
                watch.Start();
                return (int)main.Invoke(null, new object[] { new string[0] });
            }
        }

        static IEnumerable<Form> ApplicationForms()
        {
            foreach (Form form in Application.OpenForms) yield return form;
        }

        /// <summary>What the run reported to Errors.log.</summary>
        public static string Errors()
        {
            string log = Path.Combine(Folder, "Errors.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }
    }
}
