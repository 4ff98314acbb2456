/*
 * Holds the editor's process-wide settings as static fields and stores them in two files under the
 * user's documents folder. The chosen language goes as a single line in a .lng file. The style
 * colours, grid and build options, frame rate and user details go in an encrypted text file whose
 * lines are in a fixed order. Write puts every value in that order into an in-memory buffer,
 * encrypts the whole text and writes it out. Read decrypts the file and parses the same order
 * back, stopping early on shorter files so later settings keep their current values. FPSTiming
 * caches a value derived from FPS, so whatever changes FPS must reset Timing to -1.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using LESprite.StyleSettings;

using DRALETEC.Common;
using LEError;
using Common;
using Common.UI;
using Common.Class.EditorClasses;
using Language;

namespace Common.Class
{
    public class ApplicationSettings
    {
        /// <summary>
        /// Saved and restored as a plain line inside the encrypted settings text; Read replaces it
        /// only when the file reaches that position.
        /// </summary>
        public static string UserEmail = "";
        public static string UserCode = "";
        /// <summary>
        /// Stored separately by WriteLanguage and ReadLanguage, not in the encrypted settings file.
        /// </summary>
        public static string Language = "En";
        public static int KnownTerms = 1787;
        /// <summary>
        /// Frames per second; written in invariant culture by Write and read back by Read, which
        /// also resets Timing so FPSTiming follows the new value.
        /// </summary>
        public static float FPS = 30;
        /// <summary>
        /// -1 marks that FPSTiming has not yet been computed for the current FPS; any other value
        /// is returned by FPSTiming as it stands.
        /// </summary>
        public static float Timing = -1;
        public static bool HasChange = false;
        public static bool ProGridDClick = false;
        public static bool PauseMovement = false;
        public static bool UpdateFiles = false;
        public static string ProGridDClickFunction = "";

        public static ActionKey TuroBoKey = null;

        /// <summary>
        /// Resolved once, when the class is first used, so Exists, Write and Read all work on this
        /// same path.
        /// </summary>
        static string filename = MyDocuments + "ValleRo Visual RPG Studio\\Setting.ini";

        /// <summary>
        /// Supported languages are specific languages only supported by the editor. This is generally a prebuilt list and should not be changed.
        /// </summary>
        public static string[] SupportedLanguages = null;
        /// <summary>
        /// Stores all the terms of the user selected language: the one table the property grids
        /// read (LESprite.ApplicationSettings.Lang).
        /// </summary>
        public static Lang Lang { get { return LESprite.ApplicationSettings.Lang; } set { LESprite.ApplicationSettings.Lang = value; } }

        public const bool ISEDITOR = false;
        /// <summary>
        /// Base for the constants below; being consts, their concatenations are computed at compile
        /// time and copied into every assembly that uses them, so changing one means rebuilding
        /// those assemblies.
        /// </summary>
        public const string SERVER = "http://vrs-portal.example";
        public const string VERSION = "2.0.13.0";
        public const string PRODUCTCODE = "VRS1";
        /// <summary>
        /// The product name with its spaces already percent-encoded, so it can be placed in a URL
        /// path or query unchanged.
        /// </summary>
        public const string NAMEHTML = "Visual%20RPG%20Studio";
        public const string NAME = "Visual RPG Studio";
        public const string NAMELONG = "ValleRo Visual RPG Studio";
        /// <summary>
        /// Query fragment carrying PRODUCTCODE; Website, Help, LanguageHelp and Download append it
        /// after their own path.
        /// </summary>
        public const string REF = "ref=" + PRODUCTCODE;
        public const string Website = SERVER + "?" + REF;
        public const string WebsiteStats = SERVER + "/Stats.aspx?ref=";
        public const string Help = SERVER + "/Support/?" + REF;
        public const string LanguageHelp = SERVER + "/forum/yaf_topics22_Translations.aspx?" + REF;
        public const string Download = SERVER + "/Download/" + NAMEHTML + ".aspx?" + REF;
        public const string VERSIONSCRIPT = SERVER + "/Version.aspx?n=" + NAMEHTML;
        public const string UPDATEPATH = SERVER + "/Download/VisualRPGStudio.exe";
        public const string ERROREMAIL = "admin@vrs-portal.example";

        /// <summary>
        /// Time per frame in units of 100-nanosecond ticks, computed on first use and cached in
        /// Timing.
        /// </summary>
        public static float FPSTiming
        {
            get
            {
                if (Timing == -1)
                {
                    // Milliseconds per frame times 10,000 ticks per millisecond: at 30 FPS, 1000 /
                    // 30 = 33.33 ms, giving about 333,333 ticks.
                    Timing = 1000f / FPS * 10000f;
                }
                return Timing;
            }
        }

        public static bool Building = false;
        /// <summary>
        /// Determines if a dialog is open.
        /// </summary>
        public static int DialogOpen = 0;

        /// <summary>
        /// Is the current user personal documents (not including the file name).
        /// </summary>
        public static string MyDocuments { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\"; } }
        /// <summary>
        /// Does the application setting file exists?
        /// </summary>
        public static bool Exists
        {
            get
            {
                return File.Exists(filename);
            }
        }
        /// <summary>
        /// The temp folder that the application stores all its temporary files in.
        /// </summary>
        public static string TempFolder { get { return MyDocuments + "ValleRo Visual RPG Studio\\temp\\"; } }

        /// <summary>
        /// A single list shared by the whole process; it starts empty, and nothing in this class
        /// fills or clears it.
        /// </summary>
        public static System.Collections.Generic.List<ObjectBase> CopyMemory = new System.Collections.Generic.List<ObjectBase>();

        /// <summary>
        /// Writes the language to file.
        /// </summary>
        public static void WriteLanguage()
        {
            // Replaces any existing file with this one line; the folder must already exist, and
            // any I/O error reaches the caller because nothing here catches it.
            using (StreamWriter writer = new StreamWriter(MyDocuments + "ValleRo Visual RPG Studio\\Setting.lng"))
            {
                writer.WriteLine(Language);
                writer.Close();
            }
        }

        /// <summary>
        /// Reads the language from file.
        /// </summary>
        public static bool ReadLanguage()
        {
            String filename = MyDocuments + "ValleRo Visual RPG Studio\\Setting.lng";
            if (File.Exists(filename))
            {
                using (StreamReader r = new StreamReader(filename))
                {
                    // Only the first line is used; an empty file yields null, which is still
                    // stored and reported as success.
                    Language = r.ReadLine();
                    r.Close();
                    return true;
                }
            }

            // A missing file leaves Language at its current value, such as the default "En".
            return false;
        }

        /// <summary>
        /// Writes the current settings to an .ini file.
        /// </summary>
        public static void Write()
        {
            try
            {
                // The whole text is built in memory first, so encryption works on the complete
                // string and the file is written in a single call.
                using (StringWriter buffer = new StringWriter())
                {
                    // Leading blank line, consumed by the first ReadLine in Read; every line below
                    // must keep Read's order exactly, since the file holds bare values with no
                    // keys.
                    buffer.WriteLine();
                    // Colours are stored as their signed 32-bit ARGB value; opaque white, for
                    // example, is 0xFFFFFFFF, written as -1, and Color.FromArgb in Read turns it
                    // back into the same colour.
                    buffer.WriteLine(Style.FormBackgroundColor.ToArgb());
                    buffer.WriteLine(Style.DialogFooterBGColor.ToArgb());
                    buffer.WriteLine(Style.ButtonColor.ToArgb());
                    buffer.WriteLine(Style.ButtonFontColor.ToArgb());
                    buffer.WriteLine(Style.DialogHeaderColor.ToArgb());
                    buffer.WriteLine(Style.DialogHeaderFontColor.ToArgb());
                    buffer.WriteLine(Style.DialogHeaderLineColor.ToArgb());
                    buffer.WriteLine(Style.RibbonColor.ToArgb());
                    buffer.WriteLine(Style.RibbonHighlightColor.ToArgb());
                    buffer.WriteLine(Style.RibbonFontColor.ToArgb());
                    buffer.WriteLine(Style.StatusBarColor.ToArgb());
                    buffer.WriteLine(Style.StatusBarFontColor.ToArgb());
                    buffer.WriteLine(Style.RenderAreaColor.ToArgb());
                    buffer.WriteLine(Style.PaletteColor.ToArgb());
                    buffer.WriteLine(Style.RenderAreaGridColor.ToArgb());
                    // Booleans are written as True or False, the form Convert.ToBoolean in Read
                    // accepts.
                    buffer.WriteLine(BoardGrid.Display.ToString());
                    buffer.WriteLine(Style.PaletteGridColor.ToArgb());
                    buffer.WriteLine(Style.ShowTilesetGrid.ToString());
                    buffer.WriteLine(Style.PropertyGridSplitterColor.ToArgb());
                    buffer.WriteLine(Style.PropertyGridLineColor.ToArgb());
                    buffer.WriteLine(Style.PropertyGridBGColor.ToArgb());
                    buffer.WriteLine(Style.PropertyGridFontColor.ToArgb());
                    buffer.WriteLine(Style.PropertyGridHelpBGColor.ToArgb());
                    buffer.WriteLine(Style.PropertyGridHelpFontColor.ToArgb());
                    buffer.WriteLine(Style.PropertyGridShowHelp.ToString());
                    buffer.WriteLine(Style.FormFontColor.ToArgb());
                    buffer.WriteLine(Style.ScriptEditorBGColor.ToArgb());
                    buffer.WriteLine(Style.ScriptEditorFontColor.ToArgb());
                    buffer.WriteLine(Style.ScriptEditorStringFontColor.ToArgb());
                    buffer.WriteLine(Style.ScriptEditorCommandsFontColor.ToArgb());
                    buffer.WriteLine(Style.ScriptEditorClassFontColor.ToArgb());
                    buffer.WriteLine(Style.ScriptEditorCommentsFontColor.ToArgb());
                    // Invariant culture keeps the decimal point a dot, so 29.97 written under a
                    // comma-decimal locale still parses back as 29.97.
                    buffer.WriteLine(FPS.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    buffer.WriteLine(Style.GroupBoxTitleBGColor.ToArgb());
                    buffer.WriteLine(Style.GroupBoxTitleFontColor.ToArgb());
                    // Must stay on one line: a value containing a line break would shift every
                    // following value by one when read.
                    buffer.WriteLine(UserEmail);
                    buffer.WriteLine(UserCode);
                    buffer.WriteLine(Style.GroupBoxBGColor.ToArgb());
                    buffer.WriteLine(Style.GroupBoxFontColor.ToArgb());
                    buffer.WriteLine(Style.RenderAreaFade.ToString());
                    buffer.WriteLine(SettingsBuild.ShowFolderAfter.ToString());
                    buffer.WriteLine(SettingsBuild.Folder);
                    buffer.WriteLine(SettingsBuild.Execute.ToString());
                    // Two blank placeholder lines, matched by two bare ReadLine calls in Read.
                    buffer.WriteLine();
                    buffer.WriteLine();
                    buffer.WriteLine(SettingsBuild.Exit.ToString());
                    buffer.Close();


                    using (StreamWriter w = new StreamWriter(filename))
                    {
                        // Read reverses this by passing the same second argument to
                        // CryptorEngine.Decrypt.
                        w.Write(CryptorEngine.Encrypt(buffer.ToString(), true));
                        w.Close();
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denial is reported with its own message; neither catch rethrows, so a
                // failed save returns normally and leaves the in-memory settings as they were.
                Trow.Error(ex.Message + " The settings cannot be saved.");
            }
            catch (Exception ex)
            {
                Error.AppError("Unknown Error writing the application settings.", ex, true, "Application Settings Error", false);
            }
        }

        /// <summary>
        /// Reads the current settings from an .ini file.
        /// </summary>
        public static bool Read()
        {
            // Without the file, parsing is skipped and false is returned, leaving every setting at
            // its current value.
            if (Exists)
            {
                try
                {
                    string input = "";
                    using (StreamReader r = new StreamReader(filename))
                    {
                        input = r.ReadToEnd();
                        r.Close();
                    }
                    {
                        // An exception thrown during decryption or during the parsing below is
                        // caught by the catch, which reports it and returns false.
                        string output = CryptorEngine.Decrypt(input, true);
                        using (StringReader reader = new StringReader(output))
                        {
                            // Each Peek check after a value lets an older, shorter file stop early
                            // and keep defaults for the settings it lacks. The first three
                            // colours, and the lines just before PropertyGridSplitterColor, have
                            // no such check: a file cut short there reads the missing lines as
                            // transparent black and false.
                            while (reader.Peek() != -1)
                            {
                                // Skips the leading blank line that Write emits.
                                reader.ReadLine();
                                // Each value takes effect as soon as it is parsed, so a format
                                // error part-way through leaves earlier settings updated and later
                                // ones unchanged before the catch returns false.
                                Style.FormBackgroundColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                Style.DialogFooterBGColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                Style.ButtonColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ButtonFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.DialogHeaderColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.DialogHeaderFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.DialogHeaderLineColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.RibbonColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.RibbonHighlightColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.RibbonFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.StatusBarColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.StatusBarFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.RenderAreaColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PaletteColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.RenderAreaGridColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                BoardGrid.Display = Convert.ToBoolean(reader.ReadLine());
                                if (reader.Peek() == -1)
                                    break;
                                Style.PaletteGridColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                Style.ShowTilesetGrid = Convert.ToBoolean(reader.ReadLine());
                                Style.PropertyGridSplitterColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PropertyGridLineColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PropertyGridBGColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PropertyGridFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PropertyGridHelpBGColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PropertyGridHelpFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.PropertyGridShowHelp = Convert.ToBoolean(reader.ReadLine());
                                if (reader.Peek() == -1)
                                    break;
                                Style.FormFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ScriptEditorBGColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ScriptEditorFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ScriptEditorStringFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ScriptEditorCommandsFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ScriptEditorClassFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.ScriptEditorCommentsFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                // Convert.ToSingle throws on text that is not a number, which ends
                                // the read through the catch.
                                FPS = Convert.ToSingle(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                                // Clears the cache so the next FPSTiming read recomputes from the
                                // new FPS; without it, the value computed for the old rate would
                                // persist.
                                Timing = -1;
                                if (reader.Peek() == -1)
                                    break;
                                Style.GroupBoxTitleBGColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.GroupBoxTitleFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                // Taken as raw text with no conversion, so any line content is
                                // accepted.
                                UserEmail = reader.ReadLine();
                                if (reader.Peek() == -1)
                                    break;
                                UserCode = reader.ReadLine();
                                if (reader.Peek() == -1)
                                    break;
                                Style.GroupBoxBGColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.GroupBoxFontColor = Color.FromArgb(Convert.ToInt32(reader.ReadLine()));
                                if (reader.Peek() == -1)
                                    break;
                                Style.RenderAreaFade = Convert.ToBoolean(reader.ReadLine());
                                if (reader.Peek() == -1)
                                    break;
                                SettingsBuild.ShowFolderAfter = Convert.ToBoolean(reader.ReadLine());
                                if (reader.Peek() == -1)
                                    break;
                                SettingsBuild.Folder = reader.ReadLine();
                                if (reader.Peek() == -1)
                                    break;
                                SettingsBuild.Execute = Convert.ToBoolean(reader.ReadLine());
                                if (reader.Peek() == -1)
                                    break;
                                // Discards the two placeholder lines that Write emits between
                                // Execute and Exit.
                                reader.ReadLine();
                                if (reader.Peek() == -1)
                                    break;
                                reader.ReadLine();
                                if (reader.Peek() == -1)
                                    break;
                                // Last value in the layout; on a file of exactly the length Write
                                // produces, the Peek check after it ends the loop.
                                SettingsBuild.Exit = Convert.ToBoolean(reader.ReadLine());
                                if (reader.Peek() == -1)
                                    break;
                            }
                            reader.Close();
                        }
                    }
                    // True means the file existed and parsed without an exception, even if it
                    // stopped early and some settings kept their previous values.
                    return true;
                }
                catch (Exception ex)
                {
                    // Reported but not rethrown; execution falls through to return false.
                    Error.AppError("Unknown Error reading the application settings. The engine will load default settings to recover.", ex, true, "Application Settings Error", false);
                }
            }
            //force a save
            return false;
        }
    }
}
