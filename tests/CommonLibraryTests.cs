/*
 * Tests that drive the Common library the way callers use it. They cover the encrypted settings
 * file round trip in a comma-decimal culture, property grids and the collection editor labelled
 * from a loaded language table, and binary serialization of DataSettings. They also cover a
 * Connection over a loopback socket and the ConvertEx and FileEx helpers. The settings and grid
 * tests change static state (style fields, App.FPS, App.Lang, the thread culture), so they reset
 * the culture, frame rate, timing and language table when they finish. Message boxes are closed by
 * a WinForms timer that ticks while a test runs, and their captions are returned for the test to
 * check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Common;
using Common.Class;
using Common.Class.EditorClasses;
using Common.Class.EditorClasses.DataObject;
using Common.Setting;
using LESprite.StyleSettings;
using Xunit;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;

namespace Tests
{
    /// <summary>Common's library classes as a caller uses them: settings, property grids, helpers.</summary>
    public class CommonLibraryTests
    {
        #region settings file

        /// <summary>
        /// Reads the private static "filename" field of ApplicationSettings through reflection, so
        /// tests can delete, read or overwrite the same file that App.Read and App.Write use.
        /// </summary>
        static readonly string settingsFile = (string)typeof(ApplicationSettings).GetField("filename", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// Runs the test with the settings folder under the user's documents (the parent of
        /// App.TempFolder) in place, closing and recording any message box it shows.
        /// </summary>
        static List<string> InSettingsFolder(Action test)
        {
            // Normalises backslashes to slashes and then strips two directory levels from
            // App.TempFolder to reach the settings folder.
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(App.TempFolder.Replace('\\', '/')));
            // Remembers whether the folder already existed, so the finally block deletes it only
            // when this run created it.
            bool had = Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            // The caller's culture is saved so the finally block can put it back even when the
            // test throws.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A culture whose decimal mark is a comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                return ClosingMessageBoxes(test);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                // SetAll and App.Read overwrite the frame rate and timing in static state; fixed
                // values are put back so later tests do not inherit them.
                App.FPS = 30;
                App.Timing = -1;
                if (!had) Directory.Delete(folder, true);
            }
        }

        /// <summary>Runs the test, closing and recording (by caption) any message box it shows.</summary>
        internal static List<string> ClosingMessageBoxes(Action test)
        {
            List<string> shown = new List<string>();
            // A WinForms timer ticks through the message loop, and a modal MessageBox pumps that
            // loop, so the tick fires while a box is open and every 50 ms it closes whatever boxes
            // are showing.
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                closer.Tick += (s, e) =>
                {
                    // Boxes are recognised by the form type name; ToList copies the matches first,
                    // because closing a form changes Application.OpenForms during enumeration.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        shown.Add(form.Text);
                        form.Close();
                    }
                };
                closer.Start();
                test();
            }
            return shown;
        }

        /// <summary>
        /// Public fields of Style and SettingsBuild, read and written with a null target, so they
        /// are static; SetAll and All walk them in this same order.
        /// </summary>
        static readonly FieldInfo[] styleFields = typeof(Style).GetFields().Concat(typeof(SettingsBuild).GetFields()).ToArray();

        /// <summary>Gives every value the settings file holds a value of its own for n.</summary>
        static void SetAll(int n)
        {
            for (int i = 0; i < styleFields.Length; i++)
            {
                object old = styleFields[i].GetValue(null);
                // Each field gets a value tied to n and its index: a Color gets ARGB n*100+i (n=1,
                // i=3 gives 103), a bool gets true for odd n, and every other field gets the
                // string "folder"+n.
                styleFields[i].SetValue(null, old is Color ? Color.FromArgb(n * 100 + i) : old is bool ? (object)(n % 2 == 1) : "folder" + n);
            }
            BoardGrid.Display = n % 2 == 1;
            App.FPS = n + 0.5f;
            App.UserEmail = "mail" + n;
            App.UserCode = "code" + n;
        }

        static object[] All()
        {
            // Colors are compared by ToArgb because Color equality also compares name and
            // known-colour state, which a colour read back from text need not match.
            return styleFields.Select(f => f.GetValue(null) is Color ? ((Color)f.GetValue(null)).ToArgb() : f.GetValue(null))
                .Concat(new object[] { BoardGrid.Display, App.FPS, App.UserEmail, App.UserCode }).ToArray();
        }

        [Fact]
        public void SettingsWriteThenReadGivesBackEveryValueAndTheLanguage()
        {
            List<string> shown = InSettingsFolder(() =>
            {
                File.Delete(settingsFile);
                // With no file on disk, Read reports failure rather than throwing.
                Assert.False(App.Read());

                SetAll(1);
                App.Write();
                object[] written = All();
                // The email must not appear as plain text in the file, which the next test
                // decrypts with CryptorEngine.
                Assert.DoesNotContain("mail1", File.ReadAllText(settingsFile));
                SetAll(2);
                // FPSTiming follows FPS: SetAll(2) sets 2.5, so 1000/2.5*10000 gives 4,000,000.
                Assert.Equal(1000f / 2.5f * 10000f, App.FPSTiming);
                Assert.True(App.Read());
                Assert.Equal(written, All());
                // After Read restores FPS 1.5, the timing is 1000/1.5*10000, about 6,666,667.
                Assert.Equal(1000f / 1.5f * 10000f, App.FPSTiming);

                App.Language = "De";
                // The language is written and read separately from the other settings, so Read and
                // Write leave it alone.
                App.WriteLanguage();
                App.Language = "En";
                Assert.True(App.ReadLanguage());
                Assert.Equal("De", App.Language);
            });
            // A successful round trip shows no message box.
            Assert.Empty(shown);
        }

        [Fact]
        public void ASettingsFileCutShortKeepsWhatItLacksAndABrokenOneIsReported()
        {
            List<string> shown = InSettingsFolder(() =>
            {
                SetAll(1);
                App.Write();
                // Up to and including the email line.
                string[] lines = CryptorEngine.Decrypt(File.ReadAllText(settingsFile), true).Split('\n');
                // Keeps the first 37 decrypted lines, re-encrypted; values after the cut are
                // missing from the file.
                File.WriteAllText(settingsFile, CryptorEngine.Encrypt(string.Join("\n", lines.Take(37)) + "\n", true));
                SetAll(2);
                // Read still succeeds: FPS and email come from the file, while the user code and
                // the folder keep the SetAll(2) values already in memory.
                Assert.True(App.Read());
                Assert.Equal(1.5f, App.FPS);
                Assert.Equal("mail1", App.UserEmail);
                Assert.Equal("code2", App.UserCode);
                Assert.Equal("folder2", SettingsBuild.Folder);

                // Text that does not decrypt makes Read fail and show one error box, and the value
                // loaded earlier stays.
                File.WriteAllText(settingsFile, "not the settings");
                Assert.False(App.Read());
                Assert.Equal("mail1", App.UserEmail);
            });
            Assert.Equal(new[] { "Application Settings Error" }, shown);
        }

        #endregion

        #region property grids

        /// <summary>
        /// Selects the object, climbs from the selected item to the root, and lists each row as
        /// "Category/Label"; for collection values it appends the converter's text, for example
        /// "Daten/Animationen = Liste (1)".
        /// </summary>
        static List<string> Rows(PropertyGrid grid, object shown)
        {
            grid.SelectedObject = shown;
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            List<string> rows = new List<string>();
            foreach (GridItem category in root.GridItems)
                foreach (GridItem item in category.GridItems)
                    rows.Add(category.Label + "/" + item.Label + (item.Value is ICollection ? " = " + item.PropertyDescriptor.Converter.ConvertToString(item.Value) : ""));
            return rows;
        }

        /// <summary>
        /// Writes a de.xml table into a temporary folder and reads it into a fresh Lang; the folder
        /// is removed straight after, so the values must be held in memory by then.
        /// </summary>
        static void LoadLanguage(string entries)
        {
            using (TestFolder dir = new TestFolder())
            {
                dir.File("de.xml", "<Lang>" + entries + "</Lang>");
                App.Lang = new Language.Lang();
                App.Lang.ReadValues(dir.Path, "de");
            }
        }

        [Fact]
        public void PropertyGridsListTheirPropertiesUnderTheNamesOfTheOneLanguageTable()
        {
            LoadLanguage("<L name=\"@Data\">Daten</L><L name=\"@Animations\">Animationen</L><L name=\"@Collection\">Liste</L>"
                + "<L name=\"@Default\">Standard</L><L name=\"@ProjectVersion\">Version</L><L name=\"@Design\">Aussehen</L>"
                + "<L name=\"@Text\">Beschriftung</L><L name=\"@TilesetName\">Kachelsatz</L><L name=\"@Circle\">Kreis</L>");
            // The other libraries are expected to see the very same Lang instance, not a copy.
            Assert.Same(App.Lang, LESprite.ApplicationSettings.Lang);
            Assert.Same(App.Lang, Framework.GlobalLang);

            DataSettings data = new DataSettings();
            data.Animations.Add(new NamedObject { Name = "walk" });
            using (Form form = new Form())
            {
                PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                // The grid is put on a shown form before any object is selected, and only then
                // does Rows read its items.
                form.Show();
                Assert.Contains("Daten/Animationen = Liste (1)", Rows(grid, data));
                Assert.Contains("Standard/Version", Rows(grid, new EngineSettings()));
                Assert.Contains("Aussehen/Beschriftung", Rows(grid, new Common.UI.ComboBoxItem()));
                Assert.Contains("Aussehen/Daten", Rows(grid, new Common.UI.ListBoxItem()));
                Assert.Contains("Aussehen/Kachelsatz", Rows(grid, new LESprite.TileTexture()));
                // Only the label is checked for CirArea, so the category it falls under does not
                // matter.
                Assert.Contains("Kreis", Rows(grid, new LESprite.CirArea(1, 2, 3, "hit")).Select(r => r.Split('/')[1]));
            }
            // An empty table is put back so later tests do not see the German names.
            App.Lang = new Language.Lang();
        }

        /// <summary>Answers the collection editor: shows its form and lets the test work it.</summary>
        class EditorHost : IServiceProvider, IWindowsFormsEditorService, ITypeDescriptorContext
        {
            public object Instance { get; set; }
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public Action<Form> Work;
            /// <summary>
            /// The editor is given only the editor service; every other service request gets null.
            /// </summary>
            public object GetService(Type type) { return type == typeof(IWindowsFormsEditorService) ? this : null; }
            /// <summary>
            /// Shows the editor form non-modally and pumps messages so its controls exist, then
            /// lets Work drive it; OK is returned whatever Work does.
            /// </summary>
            public DialogResult ShowDialog(Form form) { form.Show(); Application.DoEvents(); Work(form); return DialogResult.OK; }
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
            public IContainer Container { get { return null; } }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
        }

        [Fact]
        public void TheCollectionEditorOpensOnItsListAndAddsItsItemType()
        {
            LoadLanguage("<L name=\"@GearTypesCollectionEditor\">Ausrüstung</L>");
            DataSettings data = new DataSettings();
            data.GearTypes.Add(new NamedObjectBone { Name = "helm" });
            data.GearTypes.Add(new NamedObjectBone { Name = "boots" });
            PropertyDescriptor gear = TypeDescriptor.GetProperties(data)["GearTypes"];
            UITypeEditor editor = (UITypeEditor)gear.GetEditor(typeof(UITypeEditor));
            // GearTypes must carry the custom editor on its property, not the default collection
            // editor.
            Assert.IsType<HelperPropertiesGrid.CustomCollectionEditor>(editor);

            string title = null;
            int listed = 0;
            EditorHost host = new EditorHost { Instance = data, PropertyDescriptor = gear };
            // The title and item count are captured before Add is clicked, and OK then commits the
            // list.
            host.Work = form =>
            {
                title = form.Text;
                listed = form.Controls.OfType<ListBox>().Single().Items.Count;
                form.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick();
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            IList edited = (IList)editor.EditValue(host, host, data.GearTypes);
            Assert.Equal("Ausrüstung", title);
            Assert.Equal(2, listed);
            // The two items listed on open plus the one Add created make three; the new one is of
            // the list's item type.
            Assert.Equal(3, edited.Count);
            Assert.IsType<NamedObjectBone>(edited[2]);
            App.Lang = new Language.Lang();
        }

        [Fact]
        public void DataSettingsSurviveTheBinaryFormatter()
        {
            DataSettings data = new DataSettings();
            data.Animations.Add(new NamedObject { Name = "walk" });
            data.Attributes.Add(new NamedObject { Name = "strength" });
            data.GearTypes.Add(new NamedObjectBone { Name = "helm", Bone = "head" });
            data.States.Add(new State { Name = "Poisoned" });
            using (MemoryStream stream = new MemoryStream())
            {
                // Serializes and deserializes the whole object; stream.Position is reset so
                // reading starts at the first byte.
                new BinaryFormatter().Serialize(stream, data);
                stream.Position = 0;
                DataSettings read = (DataSettings)new BinaryFormatter().Deserialize(stream);
                Assert.Equal("walk", read.Animations.Single().Name);
                Assert.Equal("strength", read.Attributes.Single().Name);
                Assert.Equal("head", read.GearTypes.Single().Bone);
                Assert.Equal("Poisoned", read.States.Single().Name);
                // The first attribute added gets id 0, and the lookup by name still works after
                // deserialization.
                Assert.Equal(0, read.GetAttributeID("strength"));
            }
        }

        #endregion

        #region connection and helpers

        /// <summary>A Connection over a socket connected on 127.0.0.1, and its peer.</summary>
        static Connection Connected(out Socket peer)
        {
            // Port 0 lets the system pick a free port; the listener stops after accepting, since
            // one peer is enough.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Connection connection = new Connection { Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) };
            connection.Socket.Connect((IPEndPoint)listener.LocalEndpoint);
            peer = listener.AcceptSocket();
            listener.Stop();
            return connection;
        }

        static string Collect(Connection connection, int length)
        {
            string got = "";
            // Polls Data every 10 ms for up to 5 seconds, appending what arrived, until enough
            // characters are collected.
            for (DateTime end = DateTime.Now.AddSeconds(5); got.Length < length && DateTime.Now < end; Thread.Sleep(10))
                got += connection.Data;
            return got;
        }

        [Fact]
        public void AConnectionSendsCollectsAndEndsWhenThePeerCloses()
        {
            Socket peer;
            Connection connection = Connected(out peer);
            connection.Send("hello");
            byte[] buffer = new byte[5];
            int read = 0;
            while (read < 5) read += peer.Receive(buffer, read, 5 - read, SocketFlags.None);
            Assert.Equal("hello", Encoding.ASCII.GetString(buffer));

            // The receive loop runs on a background thread so a stuck loop cannot keep the test
            // process alive.
            Thread loop = new Thread(connection.loop) { IsBackground = true };
            loop.Start();
            peer.Send(Encoding.ASCII.GetBytes("abc"));
            Assert.Equal("abc", Collect(connection, 3));
            // Data hands out buffered text once; a second read right away is empty.
            Assert.Equal("", connection.Data);

            // Closing the peer must end the loop within 5 seconds and leave the connection marked
            // disconnected.
            peer.Close();
            Assert.True(loop.Join(5000));
            Assert.False(connection.Connected);
            connection.Disconnect();
        }

        [Fact]
        public void DisconnectClosesTheSocketAndEndsTheLoop()
        {
            Socket peer;
            Connection connection = Connected(out peer);
            Thread loop = new Thread(connection.loop) { IsBackground = true };
            loop.Start();
            connection.Disconnect();
            Assert.True(loop.Join(5000));
            Assert.False(connection.Connected);
            // A zero-byte receive on the peer shows the connection was closed in an orderly way.
            Assert.Equal(0, peer.Receive(new byte[1]));
            // Sending after Disconnect throws because the socket has been disposed.
            Assert.Throws<ObjectDisposedException>(() => connection.Send("late"));
            peer.Close();
        }

        [Fact]
        public void ConvertExTurnsVectorsAndInvariantTextAndDrawsWithinItsBounds()
        {
            // Conversion must work both ways between the XNA and DirectX vector types without
            // changing any component.
            Microsoft.DirectX.Vector3 mdx = ConvertEx.ToVector3(new XnaVector3(1, -2, 3.5f));
            Assert.Equal(new Microsoft.DirectX.Vector3(1, -2, 3.5f), mdx);
            Assert.Equal(new XnaVector3(1, -2, 3.5f), ConvertEx.ToVector3(mdx));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Under de-DE a dot is still read as the decimal mark, parentheses mean negative,
                // and text with trailing garbage throws FormatException.
                Assert.Equal(2.5f, ConvertEx.ToFloat("2.5"));
                Assert.Equal(-2.5f, ConvertEx.ToFloat("(2.5)"));
                Assert.Equal(1E-05f, ConvertEx.ToFloat(1E-05f.ToString(CultureInfo.InvariantCulture)));
                Assert.Throws<FormatException>(() => ConvertEx.ToFloat("2,5x"));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // A fixed seed keeps the 200 draws repeatable; each component must fall between 0 and
            // its bound, so the negative Z bound gives values from -1 to 0.
            Random random = new Random(7);
            for (int i = 0; i < 200; i++)
            {
                XnaVector3 v = ConvertEx.ToVector3Random(random, new XnaVector3(2, 0.5f, -1));
                Assert.InRange(v.X, 0, 2);
                Assert.InRange(v.Y, 0, 0.5f);
                Assert.InRange(v.Z, -1, 0);
            }
        }

        [Fact]
        public void UrlExistsForAServedFileOnly()
        {
            // A local server serves only /version.txt, so an existing URL answers true and any
            // other path answers false.
            using (LocalHttp http = new LocalHttp().With("/version.txt", "1.0"))
            {
                Assert.True(FileEx.UrlExists(http.Url("/version.txt")));
                Assert.False(FileEx.UrlExists(http.Url("/missing.txt")));
            }
        }

        #endregion
    }
}
