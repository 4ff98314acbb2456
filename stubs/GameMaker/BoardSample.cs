// Part of the editor stand-in (see GameMaker.cs): the sample game's board. The map is made with
// the engine's own board classes and written by its Saver, as the editor saves a map; beside it go
// the tile set and the sound the map names, and a start script that plays the map.
using System.Drawing;
using System.IO;
using Common;
using Common.Class.EditorClasses;
using Common.Class.EditorClasses.DataObject;

namespace GameMaker
{
    public static partial class Program
    {
        /// <summary>
        /// The board sample's start script: loads Maps/first.map, where the player starts on event
        /// A (the player's state and layer change, a sound plays, the player zones onto event B) and
        /// then meets B (a message, once). board.txt records what each event did; at B the camera
        /// zooms, moves smoothly and takes a screenshot.
        /// </summary>
        public const string BoardScript =
@"-- Board sample: plays Maps/first.map and records to board.txt what its events do.
Scripting_RegisterClass(""All"")
function record(text)
  local f = io.open(""board.txt"", ""a"")
  f:write(text .. ""\n"")
  f:close()
end
local show = MessageBox.Show
MessageBox.Show = function(text, caption)
  record(""message '"" .. caption .. ""': "" .. text)
  show(text, caption)
end
-- The map's events call OnEvent from their scripts.
function OnEvent()
  local at = Player.get_Location()
  record(string.format(""event %d (HitType %d): player state %s, layer %d, at %d,%d"", HitEventID, HitType, Player.get_State(), Player.get_Layer(), at.X, at.Y))
  if HitEventID == 1 then
    Camera.Zoom(2)
    at = Player.get_Location()
    record(string.format(""camera zoom 2: player at %d,%d"", at.X, at.Y))
    Camera.GotoSmooth(-20, 0)
    Camera.Screenshot()
    record(""screenshot taken"")
  end
end
Gameboard.LoadMap(""Maps/first.map"")
record(""map load started"")
";

        /// <summary>The game's data: the states events may put the player in.</summary>
        static DataSettings SampleData()
        {
            DataSettings data = new DataSettings();
            data.States.Add(new State { Name = "Default" });
            data.States.Add(new State { Name = "Hero" });
            return data;
        }

        /// <summary>Writes Maps/first.map, Textures/tiles.png and Sound/step.wav.</summary>
        static void WriteBoard(string folder)
        {
            // Four 32-pixel tiles: grass, dark grass, and two frames of water.
            using (Bitmap tiles = new Bitmap(128, 32))
            {
                Color[] colours = { Color.ForestGreen, Color.DarkGreen, Color.RoyalBlue, Color.DeepSkyBlue };
                for (int x = 0; x < 128; x++)
                    for (int y = 0; y < 32; y++)
                        tiles.SetPixel(x, y, colours[x / 32]);
                tiles.Save(Path.Combine(folder, "Textures", "tiles.png"));
            }

            // A tenth of a second of a 16-bit mono PCM tone at 8 kHz.
            using (BinaryWriter wav = new BinaryWriter(File.Create(Path.Combine(folder, "Sound", "step.wav"))))
            {
                int samples = 800;
                wav.Write("RIFF".ToCharArray()); wav.Write(36 + samples * 2); wav.Write("WAVEfmt ".ToCharArray());
                wav.Write(16); wav.Write((short)1); wav.Write((short)1); wav.Write(8000); wav.Write(16000); wav.Write((short)2); wav.Write((short)16);
                wav.Write("data".ToCharArray()); wav.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                    wav.Write((short)(i % 16 < 8 ? 4000 : -4000));
            }

            // A 10x8 board of two layers at zoom 1: grass on layer 1, nothing on layer 2; water under A.
            PlayScreen.Zoom = PlayScreen.ZoomPass = 1;
            GameBoard board = Engine.GameBoard;
            board.Create(32, 10, 8, 2);
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 8; y++)
                    board.Tile[x, y].Layer[0] = (x + y) % 2;
            board.Tile[1, 1].Layer[0] = 2;
            board.TileSets.AddUniformTileSet(new LESprite.TileTexture(), 128, 32, 32, "tiles.png", 0);
            board.Player.SetLocation(32, 32);
            board.Player.Layer = 1;
            Engine.MapProperties.MoveMode = MapProperties.CameraMoveModes.Follow;
            Engine.MapProperties.BackgroundColor = Color.FromArgb(255, 0, 64, 128);

            // A, on the start tile: the Hero state, a sound, up one layer, then to tile (5, 4); its
            // water tile flickers between the two water frames.
            board.Events.Event.Add(new Event
            {
                Name = "A", Layer = 1, Location = new PointF(32, 32), Size = new Size(32, 32),
                Script = "if OnEvent then OnEvent() end", State = "Hero", Sound = "step.wav", LayerChange = 1,
                EnableZoning = true, ZoneToIndex = new Point(5, 4),
                TileAnimation = true, Frames = 2, SkipFrames = 1, Timer = 250
            });
            // B, on tile (5, 4) of layer 2: a message, once.
            board.Events.Event.Add(new Event
            {
                Name = "B", Layer = 2, Location = new PointF(160, 128), Size = new Size(32, 32),
                Script = "if OnEvent then OnEvent() end", Message = "You found the treasure!\nIt's yours.", MessageCaptionText = "Treasure", State = "Hero",
                OccursOnce = true
            });
            for (int id = 0; id < board.Events.Event.Count; id++)
                board.Events.AddEventMarkers(id);
            using (Saver saver = new Saver())
                saver.saveLevel(folder, "Maps", "first.map");
        }
    }
}
