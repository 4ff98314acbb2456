/*
 * Tests the Language table and its helpers. They cover loading an XML file of keyed strings,
 * translating keys and control texts, saving and reading the current language code, and listing
 * the language files found beside the application.
 */
using System.IO;
using System.Windows.Forms;
using Language;
using Xunit;

namespace Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ReadValuesTranslatesAndUpdatesControls()
        {
            using (TestFolder dir = new TestFolder())
            {
                // Written the way an XmlWriter writes it: no white space between the entries.
                dir.File("de.xml", "<?xml version=\"1.0\"?><Lang><L name=\"@Hello\">Hallo</L><L name=\"@Greet\">Hallo {0}</L></Lang>");
                Lang lang = new Lang();
                // Loads the file named by the code, de.xml, from the given folder.
                lang.ReadValues(dir.Path, "de");

                Assert.Equal(2, lang.Count);
                Assert.Equal("Hallo", lang.GetString("@Hello"));
                // The entry's text is a format pattern, and the extra argument fills {0}.
                Assert.Equal("Hallo Welt", lang.GetString("@Greet", "Welt"));
                // An unknown key comes back as itself.
                Assert.Equal("@Missing", lang.GetString("@Missing"));

                using (Form form = new Form())
                {
                    Panel panel = new Panel();
                    Button button = new Button { Text = "@Hello" };
                    panel.Controls.Add(button);
                    form.Controls.Add(panel);
                    // The button sits inside a panel, so Update must walk nested controls to reach
                    // it.
                    lang.Update(form.Controls);
                    Assert.Equal("Hallo", button.Text);
                }
            }
        }

        [Fact]
        public void ReadValuesOfAMissingFileThrowsAndEmptiesTheTable()
        {
            Lang lang = new Lang();
            // A missing file throws, and the table is left empty instead of keeping old entries.
            Assert.Throws<System.Exception>(() => lang.ReadValues(Path.GetTempPath(), "xx-none"));
            Assert.Equal(0, lang.Count);
            Assert.Equal("@Hello", lang.GetString("@Hello"));
        }

        [Fact]
        public void CurrentLanguageSurvivesTheFile()
        {
            using (TestFolder dir = new TestFolder())
            {
                string file = Path.Combine(dir.Path, "current.txt");
                Lang lang = new Lang { Current = "fr" };
                lang.WriteCurrentToFile(file);
                Lang read = new Lang();
                // Reading returns true and restores the code that was written.
                Assert.True(read.ReadCurrentFromFile(file));
                Assert.Equal("fr", read.Current);
                // A file that does not exist gives false instead of throwing.
                Assert.False(read.ReadCurrentFromFile(file + ".none"));
            }
        }

        [Fact]
        public void FillListsTheLanguageFolderByNativeName()
        {
            // The language folder lives beside the test host's executable. It is created here and
            // removed in finally so later tests see no folder.
            string folder = Path.Combine(Application.StartupPath, "Language");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "de.xml"), "<Lang/>");
                // An upper-case .XML extension still counts as a language file, while notes.txt
                // does not, which leaves two items.
                File.WriteAllText(Path.Combine(folder, "fr.XML"), "<Lang/>");
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
                using (ComboBox box = new ComboBox())
                {
                    new Fill().ComboBox(box, "fr", true);
                    Assert.Equal(2, box.Items.Count);
                    Assert.Equal("fr", ((NameNCode)box.SelectedItem).Code);
                    // The German file is listed under its native name.
                    Assert.Contains("Deutsch", new[] { box.Items[0].ToString(), box.Items[1].ToString() });
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FillWithoutALanguageFolderThrowsNoLanguageFiles()
        {
            // This relies on no Language folder existing beside the executable.
            using (ComboBox box = new ComboBox())
                Assert.Throws<NoLanguageFilesException>(() => new Fill().ComboBox(box, "en", true));
        }
    }
}
