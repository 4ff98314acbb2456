/*
 * Tests the LEIO file helpers against throwaway folders and a local HTTP server. Each test writes
 * its inputs through TestFolder or LocalHttp, calls the helpers, and checks the files, strings or
 * parsed fields that come back. Using blocks end the folders and the server when each test
 * finishes.
 */
using System.IO;
using System.Text;
using LEIO;
using Xunit;

namespace Tests
{
    public class LEIOTests
    {
        [Fact]
        public void CopyTakesTheMatchingFilesAndCopyWithSubsTheTree()
        {
            using (TestFolder dir = new TestFolder())
            {
                dir.File("from/start.lua", "-- start");
                dir.File("from/menu.vlua", "-- menu");
                dir.File("from/notes.txt", "notes");
                dir.File("from/sub/deep.lua", "-- deep");
                string from = Path.Combine(dir.Path, "from");

                // The filter "LUA" is expected to take both start.lua and menu.vlua. It should
                // leave out notes.txt and the file in the sub folder, so this copy covers only the
                // top level.
                LEIO.Directory.Copy(from, Path.Combine(dir.Path, "lua"), "LUA");
                Assert.Equal(new[] { "menu.vlua", "start.lua" }, Names(Path.Combine(dir.Path, "lua")));

                // The "all" copy keeps the tree, so deep.lua lands under all/sub with its text
                // unchanged.
                LEIO.Directory.CopyWithSubs(from, Path.Combine(dir.Path, "all"));
                Assert.Equal("-- deep", File.ReadAllText(Path.Combine(dir.Path, "all", "sub", "deep.lua")));
                // Three names at the top: start.lua, menu.vlua and notes.txt. Names lists only
                // files, so the sub folder and deep.lua are not counted.
                Assert.Equal(3, Names(Path.Combine(dir.Path, "all")).Length);
            }
        }

        /// <summary>
        /// Gives the bare file names of one folder, sorted ordinally, so the assertions do not
        /// depend on the order in which GetFiles enumerates.
        /// </summary>
        static string[] Names(string folder)
        {
            string[] names = System.IO.Directory.GetFiles(folder);
            for (int i = 0; i < names.Length; i++) names[i] = Path.GetFileName(names[i]);
            System.Array.Sort(names);
            return names;
        }

        [Fact]
        public void FileNamePureMatchFindsScriptsByBareName()
        {
            using (TestFolder dir = new TestFolder())
            {
                dir.File("start.lua", "");
                dir.File("menu.vlua", "");
                dir.File("readme.txt", "");
                // Both script names match while readme.txt does not, so the match goes by the
                // script extensions and not just by a file being present.
                Assert.True(Files.FileNamePureMatch(dir.Path, "start.lua"));
                Assert.True(Files.FileNamePureMatch(dir.Path, "menu.vlua"));
                Assert.False(Files.FileNamePureMatch(dir.Path, "readme.txt"));
                Assert.Contains(null, LEIO.Directory.GetAllFilesSafe(dir.Path, "lua"));
            }
        }

        [Fact]
        public void WebFileToStringReadsFromAServerAndGivesEmptyOnFailure()
        {
            // 3-byte characters: the body's reads end inside one.
            string euros = new string('€', 10000);
            // The /bom.txt body is only the UTF-8 preamble bytes, with no text after them.
            using (LocalHttp http = new LocalHttp().With("/v.txt", "1.2.0.0").With("/bom.txt", Encoding.UTF8.GetPreamble()).With("/euros.txt", euros))
            {
                Assert.Equal("1.2.0.0", Files.WebFileToString("utf8", http.Url("/v.txt"), 5000));
                // 10000 euro signs are 30000 bytes, which LocalHttp sends in 1024-byte chunks. The
                // first chunk ends after 341 whole characters and one byte of the next, so
                // decoding must carry partial characters across reads.
                Assert.Equal(euros, Files.WebFileToString("utf8", http.Url("/euros.txt"), 5000));
                // With the "text" mode, a body made only of the preamble reads as an empty string.
                Assert.Equal("", Files.WebFileToString("text", http.Url("/bom.txt"), 5000));
                // An unknown path gets a 404 from LocalHttp, and the helper is expected to return
                // "" rather than throw.
                Assert.Equal("", Files.WebFileToString("utf8", http.Url("/missing.txt"), 5000));
            }
        }

        [Fact]
        public void FileProjectReadsTheSectionsOfAGameFile()
        {
            using (TestFolder dir = new TestFolder())
            {
                // Each line of the game file is one section. Sections split on '|', '┴', a space
                // or ']' as the later assertions show, and an empty line follows the "fire" line.
                string file = dir.File("Game.dat", "Game\nHero|3|4\nplayer\nsword┴shield\nnpc1 npc2\nev1]ev2\nfire\n\n1.0.2.0\nTrue\nNew [version]\nhttp://127.0.0.1/up.exe\nhttp://127.0.0.1/v.txt\nUpdate\n60\nFalse\n");
                FileProject project = new FileProject();
                Assert.True(project.Read(file));
                Assert.Equal(new[] { "Hero", "3", "4" }, project._sptVal0);
                Assert.Equal("player", project._valPlayer);
                Assert.Equal(new[] { "sword", "shield" }, project.Items);
                Assert.Equal(new[] { "npc1", "npc2" }, project.NpcLines);
                Assert.Equal(new[] { "ev1", "ev2" }, project.Events);
                Assert.True(project._hasSpells && project._hasASpells);
                Assert.Equal("1.0.2.0", project.Version);
                Assert.True(project.ForceUpdate);
                Assert.Equal("http://127.0.0.1/v.txt", project.VersionScript);
                Assert.Equal(60, project.FPS);

                FileProject shortFile = new FileProject();
                // Only two lines, so every later section is absent.
                shortFile.Read(dir.File("Short.dat", "Game\n0\n"));
                Assert.False(shortFile._hasItems || shortFile._hasEvents || shortFile._hasSpells);
                Assert.Equal("0.1.0.0", shortFile.Version);
                Assert.Equal("", shortFile.VersionScript);
                Assert.Equal(30, shortFile.FPS);
            }
        }
    }
}
