/*
 * Checks two data-editor helpers: a MapCollision grid survives ToString and FromString, and
 * ZeroScripting builds script lines.
 */
using DataEditor;
using DataEditor.Class;
using Xunit;

namespace Tests
{
    public class DataEditorTests
    {
        [Fact]
        public void MapCollisionRoundTripsAndFillsShortInputWithBlank()
        {
            MapCollision map = new MapCollision(3, 2, true);
            map.Tile[2, 1] = 5;
            map.Tile[0, 1] = 0;
            MapCollision read = new MapCollision(3, 2, false);
            read.FromString = map.ToString();
            Assert.Equal(map.Tile, read.Tile);

            // The text fills Tile from [0,0]: 7 lands there, and the unreadable x and every cell
            // left without a value read as 1.
            read.FromString = "7,x";
            Assert.Equal(new int[,] { { 7, 1 }, { 1, 1 }, { 1, 1 } }, read.Tile);
        }

        [Fact]
        public void ZeroScriptingBuildsScriptLines()
        {
            ZeroScripting script = new ZeroScripting();
            // AddHeader gives its line without a line break, while SoundPlay, UIClear and
            // MusicStop each end in CRLF.
            Assert.Equal("Scripting_RegisterClass(\"All\")", script.AddHeader("All"));
            Assert.Equal("Sound.Play(\"hit.wav\")\r\n", string.Format(script.SoundPlay, "hit.wav"));
            Assert.Equal("UI.Clear()\r\nMusic.Stop()\r\n", script.UIClear + script.MusicStop);
        }
    }
}
