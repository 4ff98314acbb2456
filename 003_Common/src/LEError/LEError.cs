using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LEError
{
    /// <summary>
    /// Writes every report to Errors.log next to the program and shows it to the player when
    /// asked. A fatal report shuts the engine down with exit code 1.
    /// </summary>
    public static class Catch
    {
        static readonly object logKey = new object();

        /// <summary>Where the reports are written.</summary>
        public static string LogFile { get { return Path.Combine(Application.StartupPath, "Errors.log"); } }

        public static void Error(string message, Exception ex, bool show)
        {
            Report(message, ex, show, "Error", false);
        }

        internal static void Report(string message, Exception ex, bool show, string title, bool fatal)
        {
            lock (logKey)
            {
                try
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("s") + " " + title + " (" + Trow.ProductUrl + " " + Trow.ProductVersion + "): "
                        + message + (ex == null ? "" : Environment.NewLine + ex) + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            if (show)
            {
                MessageBox.Show(ex == null ? message : message + Environment.NewLine + Environment.NewLine + ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (fatal && Common.Engine.Framework != null)
            {
                Common.Engine.Framework.Shutdown(1);
            }
        }
    }

    /// <summary>
    /// Reports made by the engine's parts; each is one routine under the name its part uses.
    /// </summary>
    public static class Error
    {
        public static void GameError(string message, Exception ex, bool show, string title, bool fatal)
        {
            Catch.Report(message, ex, show, title, fatal);
        }

        public static void AppError(string message, Exception ex, bool show, string title, bool fatal)
        {
            Catch.Report(message, ex, show, title, fatal);
        }

        public static void EthierError(string message, Exception ex, bool show, string title, bool fatal)
        {
            Catch.Report(message, ex, show, title, fatal);
        }

        public static void RalreniaError(string message, Exception ex, bool show, string title, bool fatal)
        {
            Catch.Report(message, ex, show, title, fatal);
        }

        /// <summary>A message for the player about his system, shown and logged.</summary>
        public static void UserLevel(string message)
        {
            UserLevel(message, false);
        }

        public static void UserLevel(string message, bool fatal)
        {
            Catch.Report(message, null, true, "Message", fatal);
        }
    }

    /// <summary>
    /// Reports an error the moment it is made; Start installs the handlers that report every
    /// exception nobody caught.
    /// </summary>
    public class Trow
    {
        /// <summary>The product address and version every report carries.</summary>
        public static string ProductUrl = "";
        public static string ProductVersion = "";

        public Trow(string message)
        {
            Catch.Report(message, null, true, "Error", false);
        }

        public Trow(string message, Exception ex)
        {
            Catch.Report(message, ex, true, "Error", false);
        }

        /// <summary>A message the player must read; the caller decides what happens next.</summary>
        public static void Error(string message)
        {
            new Trow(message);
        }

        public static void Start()
        {
            Application.ThreadException += onThreadException;
            AppDomain.CurrentDomain.UnhandledException += onUnhandledException;
        }

        public static void Start(string url, string version)
        {
            ProductUrl = url;
            ProductVersion = version;
            Start();
        }

        static void onThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Catch.Error("Unhandled error: " + e.Exception.Message, e.Exception, true);
        }

        static void onUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            Catch.Error("Unhandled error: " + (ex == null ? "" + e.ExceptionObject : ex.Message), ex, false);
        }
    }
}
