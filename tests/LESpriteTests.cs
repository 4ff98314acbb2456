/*
 * Tests the LESprite drawing and data types with a Direct3D device and real PNGs written to a
 * temporary folder. They cover collision areas and their property-grid view, Animated sprites, the
 * texture cache, region cutting, tile sets, Picture drawing and the Timer. Most tests create a
 * fresh device from NewDevice. Sprite's LastSource, LastColor, Transform and DrawCount are read
 * back to check what a draw call asked for.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using LESprite;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Tests
{
    public class LESpriteTests
    {
        static Device NewDevice()
        {
            // Adapter 0 with hardware vertex processing and default present parameters.
            return new Device(0, DeviceType.Hardware, null, CreateFlags.HardwareVertexProcessing, new PresentParameters());
        }

        /// <summary>A width x height PNG, red but for a blue pixel at (1, 0).</summary>
        static string Image(string folder, string name, int width, int height)
        {
            string file = Path.Combine(folder, name);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                // Red everywhere, then one blue pixel at (1, 0). The region, colour-key and mirror
                // tests read back that pixel to tell which part was taken.
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.SetPixel(1, 0, Color.Blue);
                bmp.Save(file, ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void CollisionAreasRoundTripAndEditInAPropertyGrid()
        {
            CollisionAreaObj areas = new CollisionAreaObj(null);
            // Entries split on '►' and fields on 'Φ'. The first is a 0, 0, 32, 16 rectangle named
            // "hit" and the second a circle named "ring".
            areas.FromString("0Φ0Φ32Φ16Φhit►5Φ6Φ7Φ-1Φring");
            // The text must come back unchanged, including the -1 field.
            Assert.Equal("0Φ0Φ32Φ16Φhit►5Φ6Φ7Φ-1Φring", areas.MakeString());
            Assert.Equal(new Rectangle(0, 0, 32, 16), ((RecArea)areas.Area[0]).Rec);

            CirArea ring = (CirArea)areas.Area[1];
            // The circle's third field, 7, is its radius.
            Assert.Equal(7, ring.Cir.Radius);
            ring.Cir = Circle.Parse("5, 5, 20");
            ring.setCirs(new Microsoft.Xna.Framework.Vector2(10, 20), 2);
            // Each value is scaled by 2 and the offset added: 5*2+10 = 20, 5*2+20 = 30 and the
            // size 20*2 = 40 on both sides.
            Assert.Equal(new Microsoft.Xna.Framework.Rectangle(20, 30, 40, 40), ring.displayUVW);
            Assert.Equal(17, ring.middle.X);

            // The grid reads CirArea through GlobalizedObject: names come from the language table
            // and the circle converts from its "x, y, r" text.
            LESprite.ApplicationSettings.Lang = new Language.Lang();
            using (TestFolder dir = new TestFolder())
            {
                dir.File("en.xml", "<Lang><L name=\"@Circle\">Ring</L></Lang>");
                // The table is read while the folder still exists. It is not reread after the
                // using block deletes it.
                LESprite.ApplicationSettings.Lang.ReadValues(dir.Path, "en");
            }
            PropertyDescriptor cir = TypeDescriptor.GetProperties(ring)["Cir"];
            Assert.Equal("Ring", cir.DisplayName);
            // No description entry exists, so the key itself is shown.
            Assert.Equal("@CircleDescription", cir.Description);
            // The converter parses "x, y, r" text, and SetValue writes the circle back through the
            // descriptor.
            cir.SetValue(ring, cir.Converter.ConvertFromString("1, 2, 3"));
            Assert.Equal("1, 2, 3", cir.Converter.ConvertToString(ring.Cir));
            // Two numbers are too few for a circle.
            Assert.Throws<System.Exception>(() => Circle.Parse("1, 2"));
            LESprite.ApplicationSettings.Lang = new Language.Lang();
        }

        [Fact]
        public void AnimatedRoundTripsItsStringAndAdvancesFrames()
        {
            using (TestFolder dir = new TestFolder())
            {
                Image(dir.Path, "sheet.png", 64, 32);
                // The sprite names its image as media\sheet.png. The test expects that to resolve
                // to the 64-wide sheet written into the folder given to Init.
                TextureResources.Init(dir.Path);
                Device device = NewDevice();

                Animated sprite = new Animated(device, @"media\sheet.png", 0, 16, 16, 2, 4, 3, 0, 24, true, false);
                Assert.Equal(64, TextureManager.Textures[sprite.texure].Texture.GetLevelDescription(0).Width);
                string text = sprite.ToStringAlt();
                // Reading back the sprite's own string must rebuild the same string and reuse the
                // same cached texture index.
                Animated read = Animated.FromSting(device, text, "", false);
                Assert.Equal(text, read.ToStringAlt());
                Assert.Equal(sprite.texure, read.texure);

                // At 1000 frames per second a frame lasts 1 ms, so the 5 ms sleeps always cover a
                // frame. The test expects each AdvanceFrame call to move exactly one frame: 1, 2,
                // then back to 0.
                read.FPS = 1000;
                for (int i = 1; i <= 3; i++)
                {
                    Thread.Sleep(5);
                    read.AdvanceFrame();
                    Assert.Equal(i % 3, read.Frame);
                }
                // Frames run 0 to 2 for this three-frame sprite, so 3 and -1 are rejected.
                Assert.Throws<System.IndexOutOfRangeException>(() => read.Frame = 3);
                Assert.Throws<System.IndexOutOfRangeException>(() => read.Frame = -1);

                Sprite batch = new Sprite(device);
                read.Draw(batch, new Microsoft.DirectX.Vector3(), Color.White, 2f);
                Assert.Equal(1, batch.DrawCount);
                // A still sprite takes the zoom too.
                batch.Transform = Microsoft.DirectX.Matrix.Identity;
                new Animated(device, @"media\sheet.png", 0, 16, 16, 2, 4, 1, 0, 24, false, false).Draw(batch, new Microsoft.DirectX.Vector3(), Color.White, 2f);
                // Zoom 2 becomes a 2, 2, 1 scaling on the sprite's transform.
                Assert.Equal(Microsoft.DirectX.Matrix.Scaling(2f, 2f, 1f), batch.Transform);
            }
        }

        [Fact]
        public void TextureManagerCachesByFileAndKeyAndETConvertCutsRegions()
        {
            using (TestFolder dir = new TestFolder())
            {
                string file = Image(dir.Path, "tiles.png", 8, 4);
                Device device = NewDevice();
                // The index of the placeholder texture.
                int blank = TextureManager.LoadBlankTexture(device);
                int first = TextureManager.LoadTexture(true, device, file, 0);
                // The same file and colour key give back the cached index instead of loading
                // again.
                Assert.Equal(first, TextureManager.LoadTexture(true, device, file, 0));
                // A different colour key is a separate cache entry.
                int keyed = TextureManager.LoadTexture(true, device, file, Color.Blue.ToArgb());
                Assert.NotEqual(first, keyed);
                // A texture that cannot be loaded is the blank placeholder, not the one loaded last.
                int fromPack = 0, fromFile = 0;
                CommonLibraryTests.ClosingMessageBoxes(() =>
                {
                    fromPack = TextureManager.LoadTexture(device, "nothere.png", 0, true);
                    fromFile = TextureManager.LoadTexture(false, device, "nothere.png", 0);
                });
                // Both ways of loading a missing file must give the placeholder index.
                Assert.Equal(new[] { blank, blank }, new[] { fromPack, fromFile });

                // Cuts the 2 x 1 region at (0, 0) with blue as the colour key.
                Bitmap region = (Bitmap)ETConvert.FileToImage(file, 0, 0, 2, 1, Color.Blue.ToArgb());
                Assert.Equal(Color.Red.ToArgb(), region.GetPixel(0, 0).ToArgb());
                // The blue pixel at (1, 0) matches the key and turns fully transparent.
                Assert.Equal(0, region.GetPixel(1, 0).A);

                // A width of -2 from x = 1 mirrors the region, so the blue pixel comes first and
                // the red one second.
                Bitmap mirrored = ETConvert.FileToBitmap(file, 1, 0, -2, 1);
                Assert.Equal(Color.Blue.ToArgb(), mirrored.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), mirrored.GetPixel(1, 0).ToArgb());
                // A zero-width region gives no bitmap.
                Assert.Null(ETConvert.FileToBitmap(file, 0, 0, 0, 1));
            }
        }

        [Fact]
        public void UniformTileSetPacksRangesAndKeepsThemPackedAfterARemove()
        {
            using (Bitmap bmp = new Bitmap(64, 64))
            {
                Device device = NewDevice();
                UniformTileSet set = new UniformTileSet();
                foreach (int size in new[] { 64, 32, 16 })
                {
                    TileTexture tex = new TileTexture { texture = new Texture(device, bmp, Usage.None, Pool.Managed) };
                    set.AddUniformTileSet(tex, size, size, 16, "t" + size + ".png", 0);
                }
                // The three tile sets take consecutive index ranges. The first ends at 16 and each
                // later one starts just after the previous end.
                Assert.Equal(new[] { 0, 17, 22 }, new[] { set.tileTex[0].startPoition, set.tileTex[1].startPoition, set.tileTex[2].startPoition });
                Assert.Equal(16, set.tileTex[0].endPostinion);

                set.RemoveTileset(1);
                // After removing the middle set, the last one moves down to slot 1 and starts
                // right after the first set's end.
                Assert.Equal(17, set.tileTex[1].startPoition);
                Assert.Equal(18, set.tileTex[1].endPostinion);

                Sprite sprite = new Sprite(device);
                // Indexes 3 and 16 fall in the first set and 17 in the moved set; the test expects
                // two draw calls for these three instances.
                set.DrawTiles(new[] { new TileInstance { TileIndex = 3 }, new TileInstance { TileIndex = 16 }, new TileInstance { TileIndex = 17 } }, sprite);
                Assert.Equal(2, sprite.DrawCount);
            }
        }

        [Fact]
        public void AStillSpriteOfAWholeImageIsCutFromItsCorner()
        {
            using (TestFolder dir = new TestFolder())
            {
                Image(dir.Path, "still.png", 16, 16);
                Device device = NewDevice();
                Sprite sprite = new Sprite(device);
                new Animated(device, dir.Path, "still.png", true).Draw(sprite, new Microsoft.DirectX.Vector3(), Color.White);
                // With no cut given, the source is the whole 16 x 16 image from its top-left
                // corner.
                Assert.Equal(new Rectangle(0, 0, 16, 16), sprite.LastSource);
            }
        }

        [Fact]
        public void ATileSetsNewColourKeyKeepsItsTextureSize()
        {
            using (TestFolder dir = new TestFolder())
            using (Bitmap bmp = new Bitmap(8, 4))
            {
                Image(dir.Path, "tiles.png", 8, 4);
                // The texture is built from an in-memory bitmap. The path and file name point at
                // the matching 8 x 4 PNG on disk.
                TileTexture set = new TileTexture { texture = new Texture(NewDevice(), bmp, Usage.None, Pool.Managed), ProjectPathMediaSafe = dir.Path, FileName = "tiles.png" };
                // Setting a new key loads the texture again from the file; the width must stay 8
                // afterwards.
                set.transpartentKey = Color.Blue;
                Assert.Equal(8, set.texture.GetLevelDescription(0).Width);
            }
        }

        /// <summary>A picture of 16 x 16 tiles cut 8 pixels in and 4 down in a 64 x 32 texture, drawn 16 x 16.</summary>
        static Picture Tiles(Sprite sprite)
        {
            using (Bitmap bmp = new Bitmap(64, 32))
            {
                Picture picture = new Picture(new Texture(sprite.Device, bmp, Usage.None, Pool.Managed), 64, 32, 1);
                picture.CreatePictures(16, 16, 8, 4, 1, 1);
                picture.SetDestinationSize(16, 16);
                return picture;
            }
        }

        [Fact]
        public void PictureDrawsInstancesFromTheOffsetUntintedAtTheSizeAsked()
        {
            Sprite sprite = new Sprite(NewDevice());
            Tiles(sprite).Draw(new[] { new TileInstance { TileIndex = 1 } }, sprite, 32, 32);
            // Tile 1 is the second 16-wide tile: x = 8 + 16 = 24, y = 4.
            Assert.Equal(new Rectangle(24, 4, 16, 16), sprite.LastSource);
            // The instance carries no tint, so it draws in plain white.
            Assert.Equal(Color.White.ToArgb(), sprite.LastColor);
            // 32 and the 2 overlap pixels over 16-wide tiles.
            Assert.Equal(Microsoft.DirectX.Matrix.Scaling(34 / 16f, 34 / 16f, 1), sprite.Transform);
        }

        [Fact]
        public void PictureDrawsListedTilesUntintedEachAtItsOwnSize()
        {
            Sprite sprite = new Sprite(NewDevice());
            Picture picture = Tiles(sprite);
            // Slot 0 now asks for 32 x 32, and the listed draw uses that size, giving the same 34
            // / 16 scaling as above.
            picture.visiblePicture[0] = new TileInstance { W = 32, H = 32 };
            picture.Draw(sprite, new[] { 0 });
            Assert.Equal(Color.White.ToArgb(), sprite.LastColor);
            Assert.Equal(Microsoft.DirectX.Matrix.Scaling(34 / 16f, 34 / 16f, 1), sprite.Transform);
        }

        [Fact]
        public void TimerFiresOnlyAfterItsTime()
        {
            DRALETEC.Common.Timer timer = new DRALETEC.Common.Timer();
            // Before the time has passed, Check reports false.
            Assert.False(timer.Check(10000));
            Thread.Sleep(5);
            // After the 5 ms sleep, a check of 1 fires, while the 10000 checks before and after it
            // do not.
            Assert.True(timer.Check(1));
            Assert.False(timer.Check(10000));
        }
    }
}
