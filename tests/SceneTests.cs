/*
 * Checks Lua's Objects3D calls against the engine's 3D scene by running a generated game whose map
 * holds a cube with a child lid and a ball. Play writes the map, mesh and texture files and starts
 * the engine. After the first presented frame it queues the script's play() on the window thread,
 * then keeps polling until the result file ends with "end", the scene has drawn and any extra
 * check holds. Tests compare the written text and then inspect Engine.Sence directly; the
 * round-trip test instead loads and saves maps through Loader and Saver. The engine is static, so
 * Dispose puts back the game type and scene after each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Common;
using Common.Class._3D;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 3D scene and Lua's Objects3D in the running engine: the start script loads a map holding
    /// a cube (with its child lid) and a ball, then drives them through Objects3D.
    /// </summary>
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// Fields run depth|name|mesh|location|rotation|scale|collision. The depth-1 lid becomes
        /// the cube's child and takes no top-level id, so cube is 0 and ball is 1, and only the
        /// ball starts with collision on.
        /// </summary>
        const string Map = "[Map]\nTileSize=32\nSize=4,3\nLayers=1\nMoveMode=Fixed\nBackgroundColor=-16777216\n[Objects3D]\n" +
            "Object=0|cube|cube.x|0,0,0|0,0,0|1,1,1|False\nObject=1|lid|lid.x|0,1,0|0,0,0|1,1,1|False\nObject=0|ball|ball.x|3,0,0|0,0,0|1,1,1|True\n";

        // play() loads the map and waits for it; w(...) writes a line of results.
        const string Prelude =
            "Scripting_RegisterClass(\"Gameboard\") Scripting_RegisterClass(\"Objects3D\") Scripting_RegisterClass(\"UI\")\n" +
            "function play()\n" +
            "local out = io.open(\"result.txt\", \"w\")\n" +
            "local function w(...) local t = {} for i = 1, select('#', ...) do t[i] = tostring((select(i, ...))) end out:write(table.concat(t, ' '), '\\n') end\n" +
            "Gameboard.LoadMap(\"Maps\\\\scene.map\")\n" +
            "local t = os.clock() while Objects3D.GetID(\"ball\") < 0 and os.clock() - t < 10 do end\n" +
            "local O = Objects3D\n";

        /// <summary>
        /// Starts the game; once its start script has run, play() runs the way the engine runs a
        /// handler's script, and the window closes when its results are written, the scene is
        /// drawn and more() holds.
        /// </summary>
        static string Play(string lua, string mapLines = "", Func<bool> more = null)
        {
            // The caller's lines run inside play(), after the prelude's setup and before the
            // closing w('end') that Play waits for.
            EngineRun.MakeGame(Prelude + lua + "\nw('end') out:close()\nend\n");
            string folder = EngineRun.Folder;
            File.WriteAllText(Path.Combine(folder, "Maps", "scene.map"), Map + mapLines);
            File.WriteAllText(Path.Combine(folder, "Meshes", "cube.x"), "v -1 -1 -1\nv 1 1 1\nmaterial\nmaterial\n");
            File.WriteAllText(Path.Combine(folder, "Meshes", "lid.x"), "material\n");
            File.WriteAllText(Path.Combine(folder, "Meshes", "ball.x"), "v -0.5 -0.5 -0.5\nv 0.5 0.5 0.5\nmaterial\n");
            using (Bitmap wood = new Bitmap(4, 4))
                wood.Save(Path.Combine(folder, "Textures", "wood.png"));
            string result = Path.Combine(folder, "result.txt");
            bool played = false;
            int boxes = 0;
            Assert.Equal(0, EngineRun.Start(() =>
            {
                // Not while a message box just answered is still closing.
                bool quiet = boxes == (boxes = EngineRun.Messages.Count);
                if (!played && Engine.Framework.Device.PresentCount > 0)
                {
                    played = true;
                    Engine.Framework.WindowForm.BeginInvoke(new Action(() => Engine.Scripting.DoString("play()")));
                }
                // && stops at the first false, so more is called only once all the other
                // conditions hold on that check.
                return quiet && File.Exists(result) && File.ReadAllText(result).EndsWith("end\n")
                    && Engine.CurrentState == Engine.State.Inplay && Engine.Framework.Device.SubsetsDrawn > 0 && (more == null || more());
            }));
            return File.ReadAllText(result);
        }

        public void Dispose()
        {
            // The engine is static: the next test's engine starts as a 2D game again.
            Engine.CurrentGameType = Engine.GameType.World;
            Engine.Sence.Objects.FromString("");
        }

        [Fact]
        public void ObjectsAreFoundByNameRenamedAndRemoved()
        {
            // Lua evaluates w's arguments left to right, so the first GetName(1) still reads
            // "ball" and only the calls after SetName see "sphere".
            string result = Play(
                "w(O.GetID('cube'), O.GetID('ball'), O.GetID('none'), O.GetName(1), O.SetName(1, 'sphere'), O.GetID('sphere'), O.GetName(1))\n" +
                "O.RemoveChild(0, 'lid') O.Remove(1)\n" +
                "w(O.GetChildLocation(0, 'lid'), O.GetID('sphere'), O.GetName(0))\n");
            Assert.StartsWith("0 1 -1 ball sphere 1 sphere\nnil -1 cube\n", result);
            // Remove leaves a null in the slot rather than shifting the list, so the ids of later
            // objects stay the same.
            Assert.Null(Engine.Sence.Objects.Object[1]);
            Assert.Empty(Engine.Sence.Objects.Object[0].Children);
        }

        [Fact]
        public void LocationRotationAndScaleAreStoredWholeAndPerAxis()
        {
            // Whole-vector getters give one comma-joined string and per-axis getters give a Lua
            // number, so 1 set with SetRotationX reads back as "1.0".
            string result = Play(
                "w(O.SetLocation(0, 1, 2, 3), O.GetLocation(0), O.SetLocationX(0, 4.5), O.SetLocationY(0, 5.5), O.SetLocationZ(0, 6.5), O.GetLocationX(0), O.GetLocationY(0), O.GetLocationZ(0))\n" +
                "w(O.SetRotation(0, 0.5, 0.25, 0.125), O.GetRotation(0), O.SetRotationX(0, 1), O.SetRotationY(0, 2), O.SetRotationZ(0, 3), O.GetRotationX(0), O.GetRotationY(0), O.GetRotationZ(0))\n" +
                "w(O.SetScale(0, 2, 2, 2), O.GetScale(0), O.SetScaleX(0, 3), O.SetScaleY(0, 4), O.SetScaleZ(0, 5), O.GetScaleX(0), O.GetScaleY(0), O.GetScaleZ(0))\n");
            Assert.StartsWith(
                "true 1,2,3 true true true 4.5 5.5 6.5\n" +
                "true 0.5,0.25,0.125 true true true 1.0 2.0 3.0\n" +
                "true 2,2,2 true true true 3.0 4.0 5.0\n", result);
        }

        [Fact]
        public void AChildIsFoundByNameAndPlacedMovedScaledAndTurned()
        {
            // The lid starts at 0,1,0 from the map and MoveChild adds 1,0,0, giving 1,1,0. Each
            // later line sets the whole vector and then single axes, so 0,2,0 with X 7 and Z 8
            // ends at 7,2,8.
            string result = Play(
                "w(O.GetChildLocation(0, 'lid'), O.MoveChild(0, 'lid', 1, 0, 0), O.GetChildLocation(0, 'lid'))\n" +
                "w(O.SetChildLocation(0, 'lid', 0, 2, 0), O.SetChildLocationX(0, 'lid', 7), O.SetChildLocationZ(0, 'lid', 8), O.GetChildLocationX(0, 'lid'), O.GetChildLocationY(0, 'lid'), O.GetChildLocationZ(0, 'lid'))\n" +
                "w(O.SetChildScale(0, 'lid', 2, 2, 2), O.SetChildScaleX(0, 'lid', 3), O.SetChildScaleZ(0, 'lid', 4), O.GetChildScale(0, 'lid'), O.GetChildScaleX(0, 'lid'), O.GetChildScaleY(0, 'lid'), O.GetChildScaleZ(0, 'lid'))\n" +
                "w(O.SetChildRotation(0, 'lid', 1, 1, 1), O.SetChildRotationY(0, 'lid', 2), O.GetChildRotation(0, 'lid'), O.GetChildRotationX(0, 'lid'), O.GetChildRotationY(0, 'lid'), O.GetChildRotationZ(0, 'lid'))\n");
            Assert.StartsWith(
                "0,1,0 true 1,1,0\n" +
                "true true true 7.0 2.0 8.0\n" +
                "true true true 3,2,4 3.0 2.0 4.0\n" +
                "true true 1,2,1 1.0 2.0 1.0\n", result);
            Assert.Equal(new Microsoft.Xna.Framework.Vector3(7, 2, 8), Engine.Sence.Objects.Object[0].Children[0].Location);
        }

        [Fact]
        public void TexturesEmissiveColoursAndADialogReachTheMaterials()
        {
            int primitives = 0;
            // d is the fourth value written; the DialogID assert reads it back by splitting the
            // result at spaces and newlines.
            string result = Play(
                "local d = UI.AddDialog('screen', 0, 0, 64, 64, false, -1, -1, -1, -1, 0, -16777216, '', -1, false, true, true, true, false, 'Arial', 12, false, false)\n" +
                "UI.SetDialogCanRender(d, false)\n" +
                "O.SetTextureFromDialog(0, 1, d, 64, 32)\n" +
                "w(O.SetTexture(0, 0, 'wood.png'), O.SetTextureColorEmissive(0, 1, -65536), O.SetChildTextureColorEmissive(0, 'lid', 0, -16711936), d)\n",
                more: () => (primitives = Engine.Framework.Device.UserPrimitiveCount) > 0);
            Assert.StartsWith("true true true ", result);
            Object3D cube = Engine.Sence.Objects.Object[0];
            Assert.Equal(4, cube.Texture[0].Texture.GetLevelDescription(0).Width);
            Assert.Equal(Color.Red.ToArgb(), cube.Texture[1].Colors.Emissive.ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), cube.Children[0].Texture[0].Colors.Emissive.ToArgb());
            // The hidden dialog is drawn only into the mesh's material 1, a 64 x 32 texture.
            Assert.Equal(2, cube.Texture.Count);
            Assert.Equal(int.Parse(result.Split(' ', '\n')[3]), cube.Texture[1].DialogID);
            Assert.Equal(32, cube.Texture[1].Texture.GetLevelDescription(0).Height);
            Assert.True(primitives > 0);
        }

        [Fact]
        public void CollisionIsSetOnTheObjectOrOnItsNamedChild()
        {
            // Both '' and nil address the object itself, so setting collision on the lid leaves
            // the cube's own flag false until SetCollision(0, '', true).
            string result = Play(
                "w(O.GetCollision(1, ''), O.GetCollision(0, nil), O.SetCollision(0, 'lid', true), O.GetCollision(0, 'lid'), O.GetCollision(0, ''), O.SetCollision(0, '', true), O.GetCollision(0, ''))\n");
            Assert.StartsWith("true false true true false true true\n", result);
        }

        [Fact]
        public void InPlayTheSceneIsUpdatedDrawnResetAndPickedByTheMouse()
        {
            Object3D cube = null;
            Mesh before = null;
            int drawn = -1;
            // The first call of more records the cube, its mesh and the subsets drawn so far,
            // narrows the window by 40 pixels, and moves and clicks the mouse at the client's
            // centre. Later calls end the run once more than ten further subsets are drawn, so the
            // asserts see frames made after the change.
            Play("O.SetLocation(0, 0, 0.5, 0)\n", more: () =>
            {
                Device device = Engine.Framework.Device;
                if (drawn >= 0)
                    return device.SubsetsDrawn > drawn + 10;
                cube = Engine.Sence.Objects.Object[0];
                before = cube.Mesh;
                drawn = device.SubsetsDrawn;
                Form window = Engine.Framework.WindowForm;
                window.ClientSize = new Size(window.ClientSize.Width - 40, window.ClientSize.Height);
                // Handling the size change here replaces the cube's mesh: the mesh taken before it
                // is disposed and the new one is not.
                Engine.Framework.HandlePossibleSizeChange();
                Size size = Engine.Framework.Window.ClientSize;
                Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, size.Width / 2, size.Height / 2, 0));
                Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, size.Width / 2, size.Height / 2, 0));
                return false;
            });
            Assert.Equal(Engine.GameType.GameBegin, Engine.CurrentGameType);
            Assert.True(before.Disposed);
            Assert.False(cube.Mesh.Disposed);
            // M42 is the Y translation of the world matrix: the cube raised to 0.5 gives 0.5, and
            // the lid, 1 above it, gives 1.5.
            Assert.Equal(0.5f, cube.World.M42);
            Assert.Equal(0.5f, cube.Children[0].World.M42 - 1);
            Assert.Same(cube, Engine.Sence.MouseOver);
            Assert.Same(cube, Engine.Sence.Picked);
            Assert.Equal("", EngineRun.Errors());
        }

        /// <summary>
        /// Reflection calls Control's protected OnMouseMove or OnMouseDown on the render window, so
        /// its handlers run as they would for real input.
        /// </summary>
        static void Raise(string name, MouseEventArgs e)
        {
            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Engine.Framework.Window, new object[] { e });
        }

        [Fact]
        public void MissingIdsChildrenMeshesAndMapLinesAreReportedAndTheGameRunsOn()
        {
            // With object 1 removed, its calls and those on the unknown child 'none' fail softly:
            // number getters give -1.0, setters false, vector getters nil and collision false.
            string result = Play(
                "O.Remove(1)\n" +
                "w(O.GetLocationX(1), O.SetLocation(1, 1, 1, 1), O.GetScale(1), O.GetChildLocationX(0, 'none'), O.SetChildLocation(0, 'none', 1, 1, 1), O.GetChildRotation(0, 'none'), O.GetCollision(0, 'none'))\n" +
                "w(O.SetChildTextureColorEmissive(9, 'lid', 0, 0), pcall(O.GetName, 9))\n" +
                "O.SetTextureFromDialog(0, 0, 999, 8, 8)\n" +
                "w(O.GetID('ghost'), O.GetID('orphan'), O.GetID('box')) out:write('end\\n') out:close()\n" +
                "O.SetLocation(7, 1, 1, 1)\n",
                "Object=0|box|missing.x|0,0,0|0,0,0|1,1,1|False\nObject=0|ghost|cube.x|0,0|0,0,0|1,1,1|False\nObject=1|orphan|lid.x|0,0,0|0,0,0|1,1,1|False\n");
            Assert.StartsWith("-1.0 false nil -1.0 false nil false\nfalse false ", result);
            // box follows the two top-level objects, so its id is 2. ghost, whose location has
            // only two numbers, and orphan, the depth-1 line after it, are both left out.
            Assert.EndsWith("-1 -1 2\nend\n", result);
            Assert.Contains("Object org id out of range. org=9", EngineRun.Messages);
            Assert.Contains("Dialog id not found. dialogID=999", EngineRun.Messages);
            string errors = EngineRun.Errors();
            Assert.Contains("missing.x] of the 3D object \"box\" could not be loaded", errors);
            Assert.Contains("the 3D object line \"0|ghost|", errors);
            Assert.Contains("the 3D object line \"1|orphan|", errors);
            // The script writes its own 'end' and closes the file, so the w('end') that Play
            // appends writes to a closed file and raises this error.
            Assert.Contains("Lua script error.", errors);
            // An unloadable mesh leaves the object in the scene with a null Mesh.
            Assert.Null(Engine.Sence.Objects.Object[2].Mesh);
        }

        [Fact]
        public void TheMapRoundTripKeepsTheObjectsAndTheirChildren()
        {
            using (TestFolder folder = new TestFolder())
            {
                string map = folder.File("a.map", Map);
                Load(map);
                // A map with an [Objects3D] section makes a GameBegin game; the map at the end,
                // which has none, puts back World and an empty scene.
                Assert.Equal(Engine.GameType.GameBegin, Engine.CurrentGameType);
                new Common.Scripted._3D.Objects3D().SetChildLocation(0, "lid", 1.5f, -2, 0.25f);
                // A grandchild added in code checks that nesting below one level survives saving
                // and loading.
                Engine.Sence.Objects.Object[0].Children[0].Children.Add(new Object3D("knob", "knob.x"));
                string saved = Engine.Sence.Objects.ToString();
                new Saver().saveLevel(folder.Path, "Temp", "b.map");
                // Carriage returns are dropped so the check does not depend on the saver's line
                // ends.
                Assert.Contains("[Objects3D]\nObject=0|cube|cube.x|0,0,0|0,0,0|1,1,1|False\nObject=1|lid|lid.x|1.5,-2,0.25|", File.ReadAllText(Path.Combine(folder.Path, "Temp", "b.map")).Replace("\r", ""));
                Engine.Sence.Objects.FromString("");
                Load(Path.Combine(folder.Path, "Temp", "b.map"));
                Assert.Equal(saved, Engine.Sence.Objects.ToString());
                Assert.Equal("knob", Engine.Sence.Objects.Object[0].Children[0].Children[0].Name);
                Load(folder.File("c.map", "[Map]\nSize=1,1\nMoveMode=Fixed\n"));
                Assert.Empty(Engine.Sence.Objects.Object);
                Assert.Equal(Engine.GameType.World, Engine.CurrentGameType);
            }
        }

        static void Load(string map)
        {
            new Loader { filename = map, zoneInIndexX = -1, zoneInIndexY = -1, ZoneInlayer = -1 }.LoadLevel();
        }
    }
}
