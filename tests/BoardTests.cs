/*
 * Tests the engine's 2D board through the static Engine.GameBoard: the round trip of events
 * through text, the tiles each event marks, what Do does for the player or an actor, zoning within
 * a map or to another, saving and loading maps, tile animation and the camera. The direct tests
 * rebuild the shared board with NewBoard, add events with Add, which also marks their tiles, and
 * compare those marks through Marked. Event scripts set Lua globals, which Lua reads back to show
 * which events ran. The sample-game and camera tests build a game with EngineRun and check it from
 * a callback called on each update, which runs until the callback returns true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Common;
using Common.Class.EditorClasses;
using Common.Class.EditorClasses.DataObject;
using Common.Setting;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    /// <summary>The 2D board: events, markers, Do, zoning, maps, tile animation and the camera.</summary>
    public class BoardTests
    {
        /// <summary>
        /// Engine.GameBoard is static, so every test here works on the same board, and what one
        /// test leaves stays until NewBoard or a load replaces it.
        /// </summary>
        static GameBoard Board { get { return Engine.GameBoard; } }

        /// <summary>
        /// An empty 10x8 board of 32-pixel tiles and two layers at zoom 1; the player in its last
        /// tile on layer 1; the camera fixed; the game's states Default and Hero.
        /// </summary>
        static void NewBoard()
        {
            // Zoom 1 keeps event, player and tile positions in plain pixels, 32 to a tile; the
            // marks and locations asserted below assume it.
            PlayScreen.Zoom = PlayScreen.ZoomPass = 1;
            PlayScreen.UpperLeft = PointF.Empty;
            // Tile size 32, 10 columns, 8 rows, 2 layers; the player's (288, 224) below is tile
            // 288/32 = 9, 224/32 = 7, the last one.
            Board.Create(32, 10, 8, 2);
            Board.Player.SetLocation(288, 224);
            Board.Player.Layer = 1;
            Board.Player.State = "Default";
            // Clears actors an earlier test added, since the Do test indexes actors 0 and 1
            // itself.
            Board.Actors.Actor.Clear();
            // Fixed keeps the camera still when zoning moves the player, which the zoning test
            // checks through the unchanged upper left.
            Engine.MapProperties.MoveMode = MapProperties.CameraMoveModes.Fixed;
            Engine.PauseInput = false;
            // A fresh DataSettings lists only these two states; the Do test relies on a state
            // missing from this list leaving the player's state alone.
            ProjectSettings.Data = new DataSettings();
            foreach (string name in new[] { "Default", "Hero" })
                ProjectSettings.Data.States.Add(new State { Name = name });
        }

        static int Add(Event e)
        {
            Board.Events.Event.Add(e);
            // Adding to the list marks no tile; AddEventMarkers writes the new index into the
            // EventIDs of each tile the event covers, which Marked reads.
            Board.Events.AddEventMarkers(Board.Events.Event.Count - 1);
            return Board.Events.Event.Count - 1;
        }

        /// <summary>The tiles that list the event ID, "x,y" column by column.</summary>
        static string Marked(int id)
        {
            List<string> tiles = new List<string>();
            for (int x = 0; x < Board.Size.Width; x++)
                for (int y = 0; y < Board.Size.Height; y++)
                    if (Board.Tile[x, y].EventIDs.Contains(id)) tiles.Add(x + "," + y);
            // x is the outer loop, so a block over columns 2 to 4 and rows 1 to 2 reads "2,1 2,2
            // 3,1 3,2 4,1 4,2"; an event with no marks gives an empty string.
            return string.Join(" ", tiles);
        }

        /// <summary>
        /// Deletes only when present, so the finally blocks clean up however far the test got.
        /// </summary>
        static void Delete(string file) { if (File.Exists(file)) File.Delete(file); }

        /// <summary>
        /// Reads a global from the engine's Lua state; a global that is nil comes back null, as the
        /// Do test asserts for shown.
        /// </summary>
        static object Lua(string name) { return Engine.Scripting.Lua[name]; }

        /// <summary>A fresh pictures folder for the camera's screenshots.</summary>
        static string UsePictures()
        {
            string pictures = Path.Combine(EngineRun.Folder, "Pictures");
            // Emptying the folder makes the next screenshot take the plain name again, since a
            // second shot in a folder gets a number (see the camera test).
            if (Directory.Exists(pictures)) Directory.Delete(pictures, true);
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
            return pictures;
        }

        [Fact]
        public void TheBoardSampleLoadsItsMapAndItsEventsFireInPlay()
        {
            string pictures = UsePictures();
            // The sample's script logs each step to board.txt, which is deleted first so a log
            // from an earlier run cannot end the wait below.
            EngineRun.MakeGame(GameMaker.Program.BoardScript);
            string log = Path.Combine(EngineRun.Folder, "board.txt");
            File.Delete(log);
            HashSet<int> water = new HashSet<int>();
            Assert.Equal(0, EngineRun.Start(() =>
            {
                // Only tiles seen in play count, and the set keeps each frame once, so a count of
                // 2 means the tile at 1,1 has changed at least once.
                if (Engine.CurrentState == Engine.State.Inplay) water.Add(Board.Tile[1, 1].Layer[0]);
                // The update runs while the window has the focus; with no window manager, the closed message box leaves it nowhere.
                if (!Engine.Framework.Window.Focused) Engine.Framework.Window.Focus();
                // The run ends only once the message is logged, the camera has reached (-40, 0)
                // and two water frames were seen; any one alone is too early for the asserts
                // below.
                return File.Exists(log) && File.ReadAllText(log).Contains("message") && PlayScreen.UpperLeft == new PointF(-40, 0) && water.Count == 2;
            }));

            Assert.Equal(new[] {
                "map load started",
                "event 0 (HitType 0): player state Default, layer 1, at 32,32",
                "event 1 (HitType 0): player state Hero, layer 2, at 160,128",
                "camera zoom 2: player at 320,256",
                "screenshot taken",
                "message 'Treasure': You found the treasure!", "It's yours." }, File.ReadAllLines(log));
            Assert.Contains("You found the treasure!\nIt's yours.", EngineRun.Messages);
            Assert.Equal("step.wav", Engine.Sound.LastPlayed);
            Assert.Equal(new[] { 2, 3 }, water.OrderBy(i => i));
            // Event 1 is gone from its slot, and the player keeps the state and layer the events
            // gave.
            Assert.Equal(new object[] { null, "Hero", 2 }, new object[] { Board.Events.Event[1], Board.Player.State, Board.Player.Layer });
            using (Bitmap shot = new Bitmap(Path.Combine(pictures, "Sample Game_Screenshot.bmp")))
                Assert.Equal(Color.FromArgb(0, 64, 128).ToArgb(), shot.GetPixel(0, 0).ToArgb());
            // Errors collects what the engine reported; an empty string means the run reported
            // nothing.
            Assert.Equal("", EngineRun.Errors());
        }

        [Fact]
        public void EventsComeBackFromTheirTextWithEveryFieldWhateverTheTextHolds()
        {
            NewBoard();
            // Name, Message, MessageCaptionText and Script hold the record's own separators, a
            // line break, braces and entity-like text, so each must be escaped on write and
            // restored exactly on read.
            Board.Events.Event.Add(new Event
            {
                Name = "a|b]c", LayerChange = -2, Location = new PointF(49.5f, 64), Size = new Size(48, 32), Layer = 2,
                Message = "line 1\r\nline & 2", ChainEvent = "B", OccursOnce = true, Sound = "s.wav", EnableZoning = true,
                MapName = @"Maps\second.map", ZoneToIndex = new Point(3, 4), SaveMap = true, TileAnimation = true, Frames = 4,
                Timer = 100, State = "Hero", Color = Color.FromArgb(10, 20, 30, 40), MessageCaptionText = "&#93;",
                Script = "t = {1} x = t[1]", Group = "g", SkipFrames = 2
            });
            Board.Events.Event.Add(new Event { Name = "plain" });
            string text = Board.Events.ToString();
            // FromString replaces the list rather than adding to it, so the count stays 2.
            Board.Events.FromString(text);

            Assert.Equal(2, Board.Events.Event.Count);
            // Writing the events read back gives the same text, so no field drifts in a round
            // trip.
            Assert.Equal(text, Board.Events.ToString());
            Event back = Board.Events.Event[0];
            Assert.Equal(new object[] { "a|b]c", "line 1\r\nline & 2", "Hero", "&#93;", "t = {1} x = t[1]", 49.5f },
                new object[] { back.Name, back.Message, back.State, back.MessageCaptionText, back.Script, back.Location.X });
            // The whole text, both records included, is one line: the message's CRLF is stored
            // encoded.
            Assert.DoesNotContain("\n", text);

            // A record without the last two fields (Group, SkipFrames) still loads.
            Board.Events.FromString("old|0|{X=0, Y=0}|{Width=32, Height=32}|1|||False||False||0|0|False|False|0|0|Default|-1||]");
            // Single also shows the two events read before were dropped.
            Assert.Equal("old", Board.Events.Event.Single().Name);
        }

        [Fact]
        public void MarkersCoverAnEventsTilesWhenAddedMovedResizedRemovedAndLoaded()
        {
            NewBoard();
            // 64/32 = 2 and 32/32 = 1, and the right and bottom edges at 96 and 64 are exclusive,
            // so only tile 2,1 is marked.
            int e = Add(new Event { Name = "e", Location = new PointF(64, 32), Size = new Size(32, 32) });
            Assert.Equal("2,1", Marked(e));
            // Setting Location re-marks at once: x from 70 to 102 spans columns 2 and 3.
            Board.Events.Event[e].Location = new PointF(70, 32);
            Assert.Equal("2,1 3,1", Marked(e));
            // 64x40 from (70, 32) ends at 134 and 72, reaching column 4 and row 2: six tiles.
            Board.Events.Event[e].Size = new Size(64, 40);
            Assert.Equal("2,1 2,2 3,1 3,2 4,1 4,2", Marked(e));
            // SetLocation takes pixels and gives true, GetLocation answers as text; the 64x40 size
            // is kept, ending at 64 and 40, so columns and rows 0 and 1.
            Assert.True(Board.Events.SetLocation(e, 0, 0));
            Assert.Equal("0,0", Board.Events.GetLocation(e));
            Assert.Equal("0,0 0,1 1,0 1,1", Marked(e));
            // A 64x64 event in the last tile runs off the 10x8 board; only 9,7, the tile on the
            // board, is marked.
            int f = Add(new Event { Name = "f", Location = new PointF(288, 224), Size = new Size(64, 64) });
            Assert.Equal("9,7", Marked(f));
            Assert.Equal(1, Board.Events.GetID("f"));
            Assert.Equal(-1, Board.Events.GetID("g"));

            // Loading marks the same tiles as adding.
            string marks = Marked(e) + "|" + Marked(f);
            // Loading from text clears the old marks and marks the loaded events under their
            // indexes 0 and 1.
            Board.Events.FromString(Board.Events.ToString());
            Assert.Equal(marks, Marked(0) + "|" + Marked(1));
            // Remove leaves a null in the slot and clears its marks; f keeps index 1 and its tile,
            // as later indexes do not shift.
            Board.Events.Remove(0);
            Assert.Null(Board.Events.Event[0]);
            Assert.Equal("|9,7", Marked(0) + "|" + Marked(1));
        }

        [Fact]
        public void DoRunsTheScriptAndChangesStateAndLayerOrShowsTheMessageForThePlayerOrAnActor()
        {
            NewBoard();
            // MessageBox.Show is swapped for a Lua function that stores "caption: text" in shown,
            // so messages are checked without a dialog; the original waits in t8show and comes
            // back in finally.
            Engine.Scripting.DoString("t8show = MessageBox.Show MessageBox.Show = function(text, caption) shown = caption .. ': ' .. text end hits = ''");
            try
            {
                int hero = Add(new Event { Layer = 1, Size = new Size(32, 32), State = "Hero", LayerChange = 1, Message = "not with a layer change",
                    Script = "hits = hits .. HitType .. ':' .. HitEventID .. ' '" });
                int note = Add(new Event { Layer = 2, State = "Unknown", Message = "Hello", MessageCaptionText = "Note" });
                int chained = Add(new Event { Layer = 2, Message = "chained", ChainEvent = "missing" });

                // The mover's box must overlap the event, not touch it, on the event's layer.
                Assert.False(Board.Events.Collision(false, -1, hero, 32, 0, 64, 32, 1, true));
                // The same box as the event, but on layer 2 against the event's layer 1.
                Assert.False(Board.Events.Collision(false, -1, hero, 0, 0, 32, 32, 2, true));
                Assert.Equal("", Lua("hits"));
                // x 16 to 48 overlaps: the script adds HitType 0 and HitEventID 0, the state
                // becomes Hero and the layer 1 + 1 = 2, while shown stays nil.
                Board.Events.Collision(false, -1, hero, 16, 16, 48, 48, 1, true);
                Assert.Equal(new object[] { "0:0 ", "Hero", 2, null }, new[] { Lua("hits"), Board.Player.State, Board.Player.Layer, Lua("shown") });

                // An actor: HitType 1, its layer changes only from the event's layer, the player's state stays.
                Board.Actors.Actor.Add(new Actor { Layer = 1 });
                Board.Actors.Actor.Add(new Actor { Layer = 3 });
                Board.Player.State = "Default";
                // Actor 0 is on the event's layer 1 and moves to 2; actor 1, on layer 3, keeps it;
                // HitEventID is the event's index 0 both times, not the actor's.
                Board.Events.Do(hero, true, 0, true);
                Board.Events.Do(hero, true, 1, true);
                Assert.Equal(new object[] { "0:0 1:0 1:0 ", 2, 3, "Default" }, new[] { Lua("hits"), Board.Actors.Actor[0].Layer, Board.Actors.Actor[1].Layer, Board.Player.State });

                // The message shows for the player only; a state the game lacks leaves the player's.
                Board.Events.Do(note, true, 0, true);
                Assert.Null(Lua("shown"));
                Board.Player.State = "Hero";
                // The player hit shows "Note: Hello"; Unknown is not among the project's states,
                // so the player stays Hero.
                Board.Events.Do(note, false, -1, true);
                Assert.Equal(new[] { "Note: Hello", "Hero" }, new[] { Lua("shown"), Board.Player.State });

                // With a chain event, only once an event of that name exists.
                Engine.Scripting.DoString("shown = nil");
                // No event is named missing yet, so the chained event shows nothing.
                Board.Events.Do(chained, false, -1, true);
                Assert.Null(Lua("shown"));
                Board.Events.Event[hero].Name = "missing";
                // With hero renamed missing the message shows, with an empty caption, hence ":
                // chained".
                Board.Events.Do(chained, false, -1, true);
                Assert.Equal(": chained", Lua("shown"));
            }
            finally
            {
                Engine.Scripting.DoString("MessageBox.Show = t8show");
            }
        }

        [Fact]
        public void ZoningMovesThePlayerOnThisMapOrLoadsAnotherAndAnEventThatOccursOnceGoes()
        {
            // Relative map names, joined below to the project and Temp folders; finally deletes
            // all three files whatever the test reached.
            string first = Path.Combine("Maps", "t8first.map"), second = Path.Combine("Maps", "t8second.map");
            try
            {
                NewBoard();
                PlayScreen.UpperLeft = new PointF(5, 5);
                int move = Add(new Event { Layer = 1, Size = new Size(32, 32), EnableZoning = true, ZoneToIndex = new Point(3, 2) });
                // With false as its last argument Do leaves the player where it is, though the
                // event zones.
                Board.Events.Do(move, false, -1, false);
                Assert.Equal(new PointF(288, 224), Board.Player.Location);
                Board.Events.Event[move].OccursOnce = true;
                // Zoning within this map gives false; the player lands on tile 3,2, that is (96,
                // 64), the Fixed camera keeps (5, 5), and the once-only event goes with its marks.
                Assert.False(Board.Events.Do(move, false, -1, true));
                Assert.Equal(new object[] { new PointF(96, 64), new PointF(5, 5), null, "" }, new object[] { Board.Player.Location, PlayScreen.UpperLeft, Board.Events.Event[move], Marked(move) });

                // The game's own first map, and the second, which leads back to the first.
                NewBoard();
                Add(new Event { Name = "own" });
                // The game's own first map holds only own, so finding own after a load would mean
                // the Temp copy was not used.
                using (Saver saver = new Saver()) saver.saveLevel(FileLocations.ProjectPath, "Maps", "t8first.map");
                NewBoard();
                Add(new Event { Name = "back", Layer = 1, EnableZoning = true, MapName = first, ZoneToIndex = new Point(1, 1) });
                using (Saver saver = new Saver()) saver.saveLevel(FileLocations.ProjectPath, "Maps", "t8second.map");

                // The first map is saved to Temp before the load, without the event that occurs once.
                NewBoard();
                // The current map is named first, so the copy kept on leaving goes to Temp under
                // that name; an older copy is deleted beforehand.
                Engine.MapName = first;
                Delete(Path.Combine(FileLocations.TempFolder, first));
                Add(new Event { Name = "keep" });
                int go = Add(new Event { Name = "go", Layer = 2, EnableZoning = true, MapName = second, ZoneToIndex = new Point(4, 5), SaveMap = true, OccursOnce = true });
                Board.Player.Layer = 2;
                // Loading another map gives true and runs on the loader thread, which is joined
                // before asserting.
                Assert.True(Board.Events.Do(go, false, -1, true));
                ThreadController.LoaderThread.Join();
                // The second map holds only back; the player lands on tile 4,5, that is 4 × 32 =
                // 128, 5 × 32 = 160, and keeps layer 2.
                Assert.Equal(new object[] { second, "back", new PointF(128, 160), 2 }, new object[] { Engine.MapName, Board.Events.Event.Single().Name, Board.Player.Location, Board.Player.Layer });

                // Back: the saved copy is loaded before the game's own.
                Assert.True(Board.Events.Do(0, false, -1, true));
                ThreadController.LoaderThread.Join();
                // keep, not own, shows the Temp copy was loaded, and the missing go shows the
                // once-only event was dropped before the save.
                Assert.Equal(new object[] { "keep", new PointF(32, 32) }, new object[] { Board.Events.Event.Single().Name, Board.Player.Location });
            }
            finally
            {
                Delete(Path.Combine(FileLocations.ProjectPath, first));
                Delete(Path.Combine(FileLocations.ProjectPath, second));
                Delete(Path.Combine(FileLocations.TempFolder, first));
            }
        }

        [Fact]
        public void AMapComesBackFromItsFileAndLoadingPutsThePlayerOnTheZoneInTileInPlay()
        {
            NewBoard();
            Board.Tile[2, 3].Layer[1] = 5;
            Board.Tile[1, 1].Layer[0] = 3;
            // Tile 1,1 shows 3 but keeps 1 as its original; the file holds the original, so 1
            // comes back after loading.
            Board.Tile[1, 1].OrginalLayer[0] = 1;
            Event e = new Event { Name = "e", Layer = 2, Location = new PointF(64, 96), Size = new Size(64, 32), Script = "x = t[1]" };
            Add(e);
            // The events' text at zoom 1, to compare with what the load gives back.
            string events = Board.Events.ToString();
            // Saved at zoom 2, where every location and size is doubled: the file holds them at zoom 1.
            PlayScreen.Zoom = 2;
            e.Location = new PointF(128, 192);
            e.Size = new Size(128, 64);
            // At zoom 2, the player's (256, 320) is stored as (128, 160).
            Board.Player.SetLocation(256, 320);
            Board.Player.Layer = 2;
            Engine.MapProperties.BackgroundColor = Color.FromArgb(255, 1, 2, 3);
            using (TestFolder folder = new TestFolder())
            {
                using (Saver saver = new Saver()) saver.saveLevel(folder.Path, "Maps", "round.map");
                // Saving writes zoom-1 values without changing the live event.
                Assert.Equal(new RectangleF(128, 192, 128, 64), new RectangleF(e.Location, e.Size));
                string path = Path.Combine(folder.Path, "Maps", "round.map");
                // A section the reader does not know (the 3D objects') is skipped.
                File.AppendAllText(path, "[Objects3D]\nObject=box|1,2,3\n");
                // A different board, camera mode, colour, pause and state, so each assert after
                // the load shows the file or the load set it.
                Board.Create(16, 1, 1, 1);
                Engine.MapProperties.MoveMode = MapProperties.CameraMoveModes.Follow;
                Engine.MapProperties.BackgroundColor = Color.Black;
                Engine.PauseInput = true;
                Engine.CurrentState = Engine.State.GUI;
                // -1 for the zone-in tile and layer keeps the player's start from the file.
                new Loader { filename = path, zoneInIndexX = -1, zoneInIndexY = -1, ZoneInlayer = -1 }.LoadLevel();

                // Tile 0,0 was never set and reads -1, an empty tile.
                Assert.Equal(new object[] { new Size(10, 8), 32, 2, 5, 1, -1 },
                    new object[] { Board.Size, Board.TileSize, Board.LayerCount, Board.Tile[2, 3].Layer[1], Board.Tile[1, 1].Layer[0], Board.Tile[0, 0].Layer[0] });
                // The event reads back at (64, 96), 64x32, marking columns 2 and 3 of row 96/32 =
                // 3; Fixed is the mode NewBoard set before the save.
                Assert.Equal(new object[] { events, "2,3 3,3", new PointF(128, 160), 2, MapProperties.CameraMoveModes.Fixed, Color.FromArgb(255, 1, 2, 3).ToArgb() },
                    new object[] { Board.Events.ToString(), Marked(0), Board.Player.Location, Board.Player.Layer, Engine.MapProperties.MoveMode, Engine.MapProperties.BackgroundColor.ToArgb() });
                // The load ends the pause and leaves the engine in play with the World game type.
                Assert.Equal(new object[] { false, Engine.State.Inplay, Engine.GameType.World }, new object[] { Engine.PauseInput, Engine.CurrentState, Engine.CurrentGameType });

                // A zone-in tile and layer win over the map's start.
                new Loader { filename = path, zoneInIndexX = 1, zoneInIndexY = 2, ZoneInlayer = 1 }.LoadLevel();
                // Tile 1,2 is (32, 64), and layer 1 replaces the saved 2.
                Assert.Equal(new object[] { new PointF(32, 64), 1 }, new object[] { Board.Player.Location, Board.Player.Layer });
            }
        }

        [Fact]
        public void TheBoardsUpdateRunsAnEventOncePerVisitAndAnimatesItsTilesFromTheirOwnTile()
        {
            NewBoard();
            Board.Tile[1, 1].Layer[0] = 0;
            Add(new Event { Layer = 1, Location = new PointF(32, 32), Size = new Size(32, 32), TileAnimation = true, Frames = 3, SkipFrames = 1, Timer = -1,
                Script = "met = met + 1" });
            Engine.Scripting.DoString("met = 0");
            List<int> frames = new List<int>();
            // The player stays at (288, 224), off the event, during these four updates.
            for (int i = 0; i < 4; i++)
            {
                Board.Update(0, new GamePadState());
                frames.Add(Board.Tile[1, 1].Layer[0]);
            }
            // Frames 3 counts on from the tile's own 0: 1, 2, back to 0, then 1, one frame per
            // update here.
            Assert.Equal(new[] { 1, 2, 0, 1 }, frames);
            // The original stays 0 while the shown tile changes.
            Assert.Equal(0, Board.Tile[1, 1].OrginalLayer[0]);

            // Once while the player stays on it, again after leaving; on its layer; overlapping, not touching.
            List<int> met = new List<int>();
            Action<int, int, int> step = (x, y, layer) =>
            {
                Board.Player.SetLocation(x, y);
                Board.Player.Layer = layer;
                Board.Update(0, new GamePadState());
                met.Add(Convert.ToInt32(Lua("met")));
            };
            // The event spans 32 to 64 each way. (40, 40) first hit: 1; staying: still 1; (64, 32)
            // only touches it and counts as leaving; (50, 32) overlaps again: 2; layer 2 misses:
            // 2; back on layer 1 is a new visit: 3.
            step(40, 40, 1); step(40, 40, 1); step(64, 32, 1); step(50, 32, 1); step(50, 32, 2); step(50, 32, 1);
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 3 }, met);

            // Nothing moves while a map loads.
            Engine.PauseInput = true;
            int frame = Board.Tile[1, 1].Layer[0];
            // Unpaused, leaving and coming back would count a new visit; paused, met stays 3 and
            // the frame stays put.
            step(288, 224, 1); step(40, 40, 1);
            Assert.Equal(new[] { 3, 3 }, met.Skip(6));
            Assert.Equal(frame, Board.Tile[1, 1].Layer[0]);

            // Clearing the events puts the tile back.
            Board.ClearEvents();
            Assert.Equal(0, Board.Tile[1, 1].Layer[0]);
            // NotCaptured means the tile holds no original any more.
            Assert.Equal(BoardTile.NotCaptured, Board.Tile[1, 1].OrginalLayer[0]);
        }

        [Fact]
        public void TheCameraGoesZoomsFollowsZoningMovesSmoothlyAndTakesScreenshots()
        {
            string pictures = UsePictures();
            EngineRun.MakeGame("");
            Exception failure = null;
            bool ran = false;
            // CameraChecks runs once, on the first update, inside the started engine, and the
            // callback returns true to end the run.
            Assert.Equal(0, EngineRun.Start(() =>
            {
                try { if (!ran) CameraChecks(pictures); }
                catch (Exception ex) { failure = ex; }
                ran = true;
                return true;
            }));
            // ran shows the callback was reached at all.
            Assert.True(ran);
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Run in the started engine: the camera needs its back buffer.</summary>
        static void CameraChecks(string pictures)
        {
            Camera camera = PlayScreen.Camera;
            // Half the back buffer, by integer division before the float, is what the camera
            // subtracts to centre a point.
            float w = Engine.Framework.DeviceSettings.presentParams.BackBufferWidth / 2;
            float h = Engine.Framework.DeviceSettings.presentParams.BackBufferHeight / 2;
            NewBoard();
            // The camera's text uses ┴ between fields and must come back unchanged.
            camera.FromString("1┴0┴1┴2┴3┴4");
            Assert.Equal("1┴0┴1┴2┴3┴4", camera.ToString());
            camera.Goto(100, 50);
            // Goto centres the point: (100, 50) minus half the screen.
            Assert.Equal(new PointF(100 - w, 50 - h), PlayScreen.UpperLeft);
            camera.GotoCenterBoard();
            // The board's centre: 10 × 32 / 2 = 160 and 8 × 32 / 2 = 128.
            Assert.Equal(new PointF(160 - w, 128 - h), PlayScreen.UpperLeft);

            // Zoom 2 doubles every location and the events' sizes, and centres on the player.
            Board.Player.SetLocation(64, 32);
            Add(new Event { Layer = 1, Location = new PointF(96, 64), Size = new Size(32, 32), Script = "landed = true" });
            int zone = Add(new Event { Layer = 1, Location = new PointF(64, 64), Size = new Size(32, 32), EnableZoning = true, ZoneToIndex = new Point(3, 2) });
            Board.Actors.Actor.Add(new Actor { Location = new PointF(10, 20) });
            Board.Items.Item.Add(new BoardObject { Location = new PointF(5, 5) });
            camera.Zoom(2);
            Event e = Board.Events.Event[zone];
            // The player (64, 32) becomes (128, 64), the zone event (64, 64, 32, 32) becomes (128,
            // 128, 64, 64), and the actor and item double too.
            Assert.Equal(new object[] { new PointF(128, 64), new RectangleF(128, 128, 64, 64), new PointF(20, 40), new PointF(10, 10) },
                new object[] { Board.Player.Location, new RectangleF(e.Location, e.Size), Board.Actors.Actor[0].Location, Board.Items.Item[0].Location });
            Assert.Equal(new PointF(128 - w, 64 - h), PlayScreen.UpperLeft);
            // The marks stay on tile 2,2, that is 64/32 at zoom 1.
            Assert.Equal("2,2", Marked(zone));
            PlayScreen.UpperLeft = PointF.Empty;
            camera.GotoPlayer();
            Assert.Equal(new PointF(128 - w, 64 - h), PlayScreen.UpperLeft);

            // Zoning on this map lands on the zoomed tile, where the next update meets the event
            // there; the camera follows unless the map's mode is Fixed.
            Engine.MapProperties.MoveMode = MapProperties.CameraMoveModes.Follow;
            // Tile 3,2 at zoom 2 is 3 × 64 = 192, 2 × 64 = 128, and Follow centres the camera
            // there.
            Board.Events.Do(zone, false, -1, true);
            Assert.Equal(new PointF(192, 128), Board.Player.Location);
            Assert.Equal(new PointF(192 - w, 128 - h), PlayScreen.UpperLeft);
            // The landing event, (96, 64) doubled to (192, 128), is under the player now, so this
            // update runs its script.
            Board.Update(0, new GamePadState());
            Assert.Equal(true, Lua("landed"));

            // A smooth move goes a pixel per update on each axis until the point is at the upper left.
            camera.GotoSmooth(90, 60);
            // At zoom 2 the target (90, 60) is (180, 120); one update moves each axis one pixel
            // toward it.
            camera.Update();
            Assert.Equal(new PointF(193 - w, 129 - h), PlayScreen.UpperLeft);
            // Enough updates for the move to finish; the target ends up as the upper left itself,
            // not centred as with Goto.
            for (int i = 0; i < 2000; i++) camera.Update();
            Assert.Equal(new PointF(180, 120), PlayScreen.UpperLeft);
            Assert.Equal(new PointF(192, 128), Board.Player.Location);
            // A tile is 64 pixels at zoom 2, so 180/64 and 120/64 truncate to tile 2,1.
            Assert.Equal(new Point(2, 1), PlayScreen.Visible.Location);

            // Zooming back halves the event to its first size, and the marks do not move.
            camera.Zoom(1);
            Assert.Equal(new RectangleF(64, 64, 32, 32), new RectangleF(e.Location, e.Size));
            Assert.Equal("2,2", Marked(zone));

            camera.Screenshot();
            // The second shot does not overwrite the first: it takes the name with 1 added.
            camera.Screenshot();
            Assert.Equal(new[] { "Sample Game_Screenshot.bmp", "Sample Game_Screenshot1.bmp" },
                Directory.GetFiles(pictures).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
