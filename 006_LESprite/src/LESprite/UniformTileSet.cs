/*
 * Loads and caches Direct3D textures and cuts tile sheets into square tiles for a 2D sprite
 * renderer. TextureManager keeps process-wide static lists of textures, and the list index each
 * load method returns is the handle. Lookups match by file name, and usually by color key too; a
 * failed load falls back to a shared blank placeholder. UniformTileSet numbers the tiles of all
 * its TileTexture sheets in one global index range, leaving one unused index between consecutive
 * sets, and DrawTiles maps each TileInstance's index back to a sheet and a source rectangle before
 * drawing it with a Sprite. TileTexture shows its color key in a property grid and rebuilds its
 * texture when the key changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace LESprite {
    public class UniformTileSet {
        /// <summary>
        /// Sets in the order their global ranges were assigned. DrawTiles picks the first set whose
        /// endPostinion exceeds an index, so the ranges must stay ascending in this order.
        /// </summary>
        public List<TileTexture> tileTex = new List<TileTexture>();

        float tileWidth;
        float tileHeight;
        float destWidth;
        float destHeight;

        /// <summary>
        /// Cuts t into (width/TileSize)×(height/TileSize) squares and gives it the next global
        /// range. A set's tiles use startPoition up to endPostinion−1, endPostinion itself stays
        /// unused, and the next set starts one past it. Example: a first sheet of 256×128 with
        /// TileSize 32 gets 8×4 = 32 tiles, start 0 and end 32, and the next set starts at 33.
        /// </summary>
        public void AddUniformTileSet(TileTexture t, int width, int height, int TileSize, string _filename, int _transparentcyKey) {
            t.imgWidth = width;
            t.imgHeight = height;
            t.FileName = _filename;
            t.TranspartentKey = _transparentcyKey;
            t.CreateTiles(TileSize, TileSize, 0, 0, (width / TileSize), (height / TileSize));
            if (tileTex.Count == 0)
                t.startPoition = 0;
            else
                t.startPoition = (tileTex[tileTex.Count - 1].endPostinion) + 1;
            t.endPostinion = t.startPoition + t.tiles.Length;
            tileTex.Add(t);
        }

        public void RemoveLastTileSet() {
            // No other set's range depends on the last one, so nothing is shifted. On an empty
            // list RemoveAt(-1) throws ArgumentOutOfRangeException.
            tileTex.RemoveAt(tileTex.Count-1);
        }
        public void RemoveTileset(int _id) {
            // The removed range and the unused index after it.
            int lost = tileTex[_id].tiles.Length + 1;
            tileTex.RemoveAt(_id);
            // Every later set shifts down by the removed range so the global ranges stay packed
            // as AddUniformTileSet packs them. Existing TileInstance indices are not renumbered.
            for (int i = _id; i < tileTex.Count; i++) {
                tileTex[i].startPoition -= lost;
                tileTex[i].endPostinion -= lost;
            }
        }

        public void SetTileDestinationSize(float width, float height){
            destWidth = width;
            destHeight = height;
        }

        /// <summary>
        /// Draws each instance tinted white at alpha _opacity, so lower values fade the tiles. Any
        /// exception, including an alpha outside 0–255, is shown as a stack trace and ends the
        /// remaining draws.
        /// </summary>
        public void DrawTiles(TileInstance[] instances, Sprite sprite, int _opacity) {
            try {
                // Color.Transparent supplies white RGB, and only its alpha is replaced.
                System.Drawing.Color tint = Color.FromArgb(_opacity, Color.Transparent);
                for (int i = 0; i < instances.Length; i++) {
                    Vector3 pos = new Vector3(instances[i].X, instances[i].Y, instances[i].Z);
                    for (int x = 0; x < tileTex.Count; x++) {
                        // Because ranges ascend, the first set whose end exceeds the index owns
                        // it. Example: with sets 0–31 (end 32) and 33–40 (end 41), index 35 fails
                        // the first test and gives 35−33 = 2 in the second set.
                        if (instances[i].TileIndex < tileTex[x].endPostinion) {
                            int indexInSet = instances[i].TileIndex - tileTex[x].startPoition;
                            // An index equal to a set's unused end slot, such as 32 above, falls
                            // one below the next set's start and gives −1, so nothing is drawn. An
                            // index at or above the last set's end matches no set and is skipped
                            // as well.
                            if (indexInSet == -1)
                                break;
                            // A zero center puts the rectangle's top-left corner at pos.
                            sprite.Draw(tileTex[x].texture, tileTex[x].tiles[indexInSet], Vector3.Empty, pos, tint);
                            break;
                        }
                    }
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.StackTrace);
            }
        }
        /// <summary>
        /// Same lookup with color −1, which is opaque white, so the texture is drawn untinted.
        /// Exceptions are not caught here.
        /// </summary>
        public void DrawTiles(TileInstance[] instances, Sprite sprite) {
            for (int i = 0; i < instances.Length; i++) {
                Vector3 pos = new Vector3(instances[i].X, instances[i].Y, instances[i].Z);
                for (int x = 0; x < tileTex.Count; x++) {
                    if (instances[i].TileIndex < tileTex[x].endPostinion) {
                        int indexInSet = instances[i].TileIndex - tileTex[x].startPoition;
                        if (indexInSet == -1)
                            break;
                        sprite.Draw(tileTex[x].texture, tileTex[x].tiles[indexInSet], Vector3.Empty, pos, -1);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// X and Y are divided by _zoom before drawing, while Z and the tile size stay as they are.
        /// With _zoom 2, a tile at (64, 32) is drawn at (32, 16). Float division makes a zero zoom
        /// give infinite positions instead of throwing.
        /// </summary>
        public void DrawTiles(TileInstance[] instances, Sprite sprite, float _zoom) {
            for (int i = 0; i < instances.Length; i++) {
                Vector3 pos = new Vector3(instances[i].X / _zoom, instances[i].Y / _zoom, instances[i].Z);
                for (int x = 0; x < tileTex.Count; x++) {
                    if (instances[i].TileIndex < tileTex[x].endPostinion) {
                        int indexInSet = instances[i].TileIndex - tileTex[x].startPoition;
                        if (indexInSet == -1)
                            break;
                        sprite.Draw(tileTex[x].texture, tileTex[x].tiles[indexInSet], Vector3.Empty, pos, -1);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One cache entry: the texture plus the name and color key used to find it again.
    /// </summary>
    public class LETextureMap {
        public Texture Texture;
        public string FileName;
        public int TransparentcyKey;
    }

    /// <summary>
    /// One cube map entry, matched by name alone.
    /// </summary>
    public class LECubeTextureMap {
        public CubeTexture Texture;
        public string FileName;
    }

    public class TextureManager {
        static List<LETextureMap> textures = new List<LETextureMap>();
        /// <summary>
        /// The lock guards only reading or replacing the list reference. Adding to or iterating the
        /// returned list happens outside it.
        /// </summary>
        public static List<LETextureMap> Textures {
            get {
                lock (key) {
                    return textures;
                }
            }
            set {
                lock (key) {
                    textures = value;
                }
            }
        }
        static string key = "dsdgggrr";

        static List<LECubeTextureMap> cubeTextures = new List<LECubeTextureMap>();
        public static List<LECubeTextureMap> CubeTextures {
            get {
                lock (cubeKey) {
                    return cubeTextures;
                }
            }
            set {
                lock (cubeKey) {
                    cubeTextures = value;
                }
            }
        }
        static string cubeKey = "cubeKey";

        static string lastMsg = "";

        /// <summary>
        /// Returns the cache index for this name and color key, loading from TextureResources when
        /// no entry matches. The image information is read first so the texture is created at the
        /// image's own size, mip count and format, with no filtering and with _colorKey pixels made
        /// transparent.
        /// </summary>
        public static int LoadTexture(Device _device, string _filename, int _colorKey, bool _usesResourse) {

		try{
            for (int i = 0; i < Textures.Count; i++) {
                if (Textures[i].FileName.Equals(_filename) && Textures[i].TransparentcyKey ==_colorKey){
                    return i;
                }
            }

            LETextureMap ltm = new LETextureMap();
            ltm.FileName = _filename;

			// Resource streams are opened twice because reading the image info consumes the first
			// stream. Each is closed once read.
			ImageInformation ii;
			using (System.IO.Stream s = TextureResources.GetFileStream(_filename))
				ii = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromStream(s);
			Texture tt;
			using (System.IO.Stream s = TextureResources.GetFileStream(_filename))
				tt = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(_device, s, ii.Width, ii.Height, ii.MipLevels, Usage.None, ii.Format, Pool.Managed, Filter.None, Filter.None, _colorKey);

			ltm.Texture = tt;
            ltm.TransparentcyKey = _colorKey;
            Textures.Add(ltm);
		}
		catch(Exception e){
			MessageBox.Show(e.Message + " Texture Resources Filename" + _filename);
			// On failure the blank placeholder stands in.
			return LoadBlankTexture(_device);
		}
            // The new entry was appended, so its index is the last one.
            return (Textures.Count-1);
        }

        static Texture sizedBlank = null;
        /// <summary>
        /// Creates one placeholder texture on first use and returns that same instance afterwards,
        /// so _device matters only on the first successful call. If creation fails, the message is
        /// shown, null is returned and the next call tries again.
        /// </summary>
        public static Texture Blank(Device _device) {
            if (blank == null) {
                try {
					System.Drawing.Bitmap t = LESprite.ETConvert.Blank();
                    
                    Bitmap bm = new Bitmap(t);
                    Texture texture = new Texture(_device, bm, Usage.None, Pool.Managed);

                    t.Dispose();
                    bm.Dispose();
                    
                    blank = texture;
                } catch (Exception e) {
                    MessageBox.Show(e.Message);
                }
            }
            return blank;
        }

		static Texture blank;

        /// <summary>
        /// Cached apart from the plain blank. Only the size from the first successful call is used,
        /// and later calls get that texture whatever _width and _height they pass.
        /// </summary>
        public static Texture Blank(Device _device, int _width, int _height) {
            if (sizedBlank == null) {
                try {
					System.Drawing.Bitmap t = LESprite.ETConvert.Blank(_width, _height);

                    Bitmap bm = new Bitmap(t);
                    Texture texture = new Texture(_device, bm, Usage.None, Pool.Managed);

                    t.Dispose();
                    bm.Dispose();

                    sizedBlank = texture;
                } catch (Exception e) {
                    MessageBox.Show(e.Message);
                }
            }
            return sizedBlank;
        }

        static int memBank = -1;
        /// <summary>
        /// Adds at most one "Blank" entry with key −1 and returns its index, so every failed load
        /// points at the same entry. A loaded file named "Blank" with key −1 would also be taken as
        /// this entry. If creation throws, nothing is added and the last existing index is
        /// returned, or −1 for an empty list.
        /// </summary>
        public static int LoadBlankTexture(Device _device) {
            try {
                for (int i = 0; i < Textures.Count; i++) {
                    if (Textures[i].FileName.Equals("Blank") && Textures[i].TransparentcyKey == (-1)) {
                        return i;
                    }
                }
                LETextureMap ltm = new LETextureMap();
                ltm.FileName = "Blank";

				System.Drawing.Bitmap t = LESprite.ETConvert.Blank();
                Bitmap bm = new Bitmap(t);

				Texture texture = new Texture(_device, bm, Usage.None, Pool.Managed);
                ltm.Texture = texture;

                ltm.TransparentcyKey = -1;

                t.Dispose();
                bm.Dispose();
                Textures.Add(ltm);
                 
            } catch (Exception e) {
                MessageBox.Show(e.Message);
            }
            return (Textures.Count-1);
        }

        /// <summary>
        /// Registers a texture created elsewhere under name. The match is by name alone: an
        /// existing entry keeps its index and has its texture and key replaced, so every holder of
        /// that index sees the new texture.
        /// </summary>
        public static int LoadTexture(Device device, Texture _textur, int _colorKey, bool p, string name) {
            int id = -1;
            for (int i = 0; i < Textures.Count; i++) {
                if (Textures[i].FileName.Equals(name)) {
                    id = i;
                    break;
                }
            }
            if (id == -1) {
                LETextureMap ltm = new LETextureMap();
                ltm.FileName = name;
                ltm.Texture = _textur;
                ltm.TransparentcyKey = _colorKey;
                Textures.Add(ltm);
                id = Textures.Count - 1;
            }
            else {
                Textures[id].Texture = _textur;
                Textures[id].FileName = name;
                Textures[id].TransparentcyKey = _colorKey;
            }


            return id;
        }

		

        /// <summary>
        /// Returns the cache index for this name and key. In the editor the file is read from disk
        /// by its path; otherwise the directory is dropped and the bare name is read from
        /// TextureResources. The entry keeps the name as passed, so a later lookup with the same
        /// full path hits the cache.
        /// </summary>
        public static int LoadTexture(bool _isEditor, Device _device, string _filename, int _colorKey) {

            try
            {
                for (int i = 0; i < Textures.Count; i++)
                {
                    if (Textures[i].FileName.Equals(_filename) && Textures[i].TransparentcyKey == _colorKey)
                    {
                        return i;
                    }
                }
                LETextureMap ltm = new LETextureMap();
                ltm.FileName = _filename;

                Texture tt = null;

                if (_isEditor)
                {
					if (!System.IO.File.Exists(_filename)) {

                        // lastMsg remembers the last missing file reported, so repeated lookups of
                        // one missing file show the box only once until a different file is
                        // reported. Index 0, the first cache entry, is returned rather than the
                        // blank placeholder.
                        if (lastMsg != _filename) {
                            MessageBox.Show("Texture [" + _filename + "] is missing. Replace file or update object to a other image file.");
                            lastMsg = _filename;
                        }
                        return 0;
                    }
					ImageInformation ii = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromFile(_filename);
					tt = Microsoft.DirectX.Direct3D.TextureLoader.FromFile(_device, _filename, ii.Width, ii.Height, ii.MipLevels, Usage.None, ii.Format, Pool.Managed, Filter.None, Filter.None, _colorKey);
                }
                else
                {
					// Remove keeps everything up to and including the last backslash, and Replace
					// deletes that prefix: "maps\tiles\grass.png" becomes "grass.png".
					if (_filename.Contains(@"\"))
						_filename = _filename.Replace(_filename.Remove(_filename.LastIndexOf(@"\") + 1), "");


					ImageInformation ii;
					using (System.IO.Stream s = TextureResources.GetFileStream(_filename))
						ii = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromStream(s);
					using (System.IO.Stream s = TextureResources.GetFileStream(_filename))
						tt = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(_device, s, ii.Width, ii.Height, ii.MipLevels, Usage.None, ii.Format, Pool.Managed, Filter.None, Filter.None, _colorKey);
                }

                ltm.Texture = tt;
                ltm.TransparentcyKey = _colorKey;
                Textures.Add(ltm);

            }
            catch (Exception e)
            {
                MessageBox.Show("Texture [" + _filename + "] Error. " + e.Message);
                return LoadBlankTexture(_device);
            }
            return (Textures.Count-1);
        }

        /// <summary>
        /// Reloads every cached texture from its source. UpdateTexture reloads all entries that
        /// share a name, so a name stored under several color keys is reloaded once for each such
        /// entry.
        /// </summary>
        public static void Refresh(Device _device, bool _isEditor) {
            for (int i = 0; i < Textures.Count; i++) {
                UpdateTexture(Textures[i].FileName, _device, _isEditor);
            }
        }

        /// <summary>
        /// Reloads every entry named _filename, keeping each entry's index and its own color key.
        /// An editor error shows a message and stops the scan; a resource error is swallowed for
        /// that entry and the scan goes on.
        /// </summary>
        public static void UpdateTexture(string _filename, Device _device, bool _isEditor) {
            try {
                for (int i = 0; i < Textures.Count; i++) {
                    if (Textures[i].FileName.Equals(_filename))
                    {
						LETextureMap ltm = Textures[i];
                        if (_isEditor)
                        {
							ImageInformation ii = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromFile(_filename);
							ltm.Texture = Microsoft.DirectX.Direct3D.TextureLoader.FromFile(_device, _filename, ii.Width, ii.Height, ii.MipLevels, Usage.None, ii.Format, Pool.Managed, Filter.None, Filter.None, ltm.TransparentcyKey);
                        }
                        else
                        {
                            try
                            {
                                // The bare name is kept apart, so later entries still match the full one.
                                string name = _filename;
                                if (name.Contains(@"\"))
                                    name = name.Replace(name.Remove(name.LastIndexOf(@"\") + 1), "");

								using (System.IO.Stream s = TextureResources.GetFileStream(name))
								{
                                    // The old texture is disposed before the new one is read. The
                                    // outer stream s supplies the image information and the second
                                    // stream supplies the pixels.
                                    ltm.Texture.Dispose();
                                    ImageInformation ii = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromStream(s);
									using (System.IO.Stream data = TextureResources.GetFileStream(name))
										ltm.Texture = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(_device, data, ii.Width, ii.Height, ii.MipLevels, Usage.None, ii.Format, Pool.Managed, Filter.None, Filter.None, ltm.TransparentcyKey);
								}
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message + " Texture Filename" + _filename);
            }
        }

        /// <summary>
        /// Loads a cube map from the file path in both modes, with no color key. The stored name
        /// has its directory removed, while the lookup compares against the argument as given. On
        /// failure nothing is added and the last cube index is returned, or −1 when there is none.
        /// </summary>
        public static int LoadCubeTexture(bool _isEditor, Device _device, string _filename) {
            try
            {

                for (int i = 0; i < CubeTextures.Count; i++)
                {
                    if (CubeTextures[i].FileName.Equals(_filename))
                    {
                        return i;
                    }
                }
                LECubeTextureMap ltm = new LECubeTextureMap();

                CubeTexture tt = null;
                ImageInformation ii = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromFile(_filename);
				tt = Microsoft.DirectX.Direct3D.TextureLoader.FromCubeFile(_device, _filename, ii.Width, ii.MipLevels, Usage.None, ii.Format, Pool.Managed, Filter.None, Filter.None, -1);

                if (_filename.Contains(@"\"))
                    _filename = _filename.Replace(_filename.Remove(_filename.LastIndexOf(@"\") + 1), "");
                ltm.FileName = _filename;

                ltm.Texture = tt;

                CubeTextures.Add(ltm);

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "Cube Texture Filename" + _filename);
            }
            return (CubeTextures.Count - 1);
        }
    }

    /// <summary>
    /// A tile sheet: its texture, its source rectangles and its global index range in
    /// UniformTileSet, edited in a property grid where changing the color key reloads the texture.
    /// </summary>
    public class TileTexture : GlobalizedPropertyGrid.GlobalizedObject {

        

        /// <summary>
        /// Set true whenever the color key setter rebuilds a texture; nothing in this class clears
        /// it.
        /// </summary>
        public static bool RefreshTileset;

        public int imgWidth;
        public int imgHeight;
        private string fileName;

        public string ProjectPathMediaSafe;

        public int TranspartentKey;
        public Size Size;

        /// <summary>
        /// First global tile index of this set. Its tiles run up to endPostinion−1.
        /// </summary>
        public int startPoition;
        public int endPostinion;

        public int TileSize;

        public Texture texture;
        public Rectangle[] tiles;

        #region Attributes Getter and Setters
        [GlobalizedPropertyGrid.GlobalizedCategory("Design"),
        DisplayName("TilesetName"),
        ReadOnly(true)]
        public string FileName {
            get {
                return fileName;
            }
            set {
                fileName = value;
            }
        }
        /// <summary>
        /// Shows the int ARGB key as a Color in the grid. Setting it stores the key and, if the
        /// image exists under ProjectPathMediaSafe, rebuilds the texture from that file; otherwise
        /// only the key changes and a message is shown.
        /// </summary>
        [GlobalizedPropertyGrid.GlobalizedCategory("Design")]
        public Color transpartentKey {
            get {
                return Color.FromArgb(this.TranspartentKey);
            }
            set {
                this.TranspartentKey = value.ToArgb();
                string filename = System.IO.Path.Combine(ProjectPathMediaSafe, fileName);
                if (System.IO.File.Exists(filename)) {
                    Image t;
                    // GDI+ cannot read TGA or DDS, so those files go through ETConvert, and the
                    // image is used only for its size. This is a substring test on the whole name,
                    // not an extension test.
                    if (fileName.ToLowerInvariant().Contains(".tga") || fileName.ToLowerInvariant().Contains(".dds")) {
                        t = ETConvert.FileToBitmap(filename);
                    } else {
                        t = Image.FromFile(filename);
                    }
                    // The texture is rebuilt at the image size with a full mip chain, in 32-bit
                    // ARGB, using the existing texture's device. That texture must already exist.
                    texture = TextureLoader.FromFile(texture.Device, filename, t.Size.Width, t.Size.Height, 0, Usage.None, Format.A8R8G8B8, Pool.Managed, Filter.None, Filter.None, this.TranspartentKey);
                    t.Dispose();
                    RefreshTileset = true;
                } else {
                    MessageBox.Show("Image file [" + filename + "] no longer exists. Replace file or remove this tileset.\n\nTo remove a tileset right click it and select remove. To undelete the file check your recycle bin located on your desktop.");
                }

            }
        }
        #endregion

        /// <summary>
        /// Fills tiles row by row at index x + y·numTilesX. The counts are raised to whatever fits
        /// the image but never lowered. leftOffset adds a gap before each column, and rows step by
        /// TileSize, which is the width, so rows line up only for square tiles. Example: width 32
        /// and leftOffset 2 put the columns at x = 2, 36, 70.
        /// </summary>
        public void CreateTiles(int width, int height, int leftOffset, int topOffset, int numTilesX, int numTilesY) {
            if (imgWidth / width > numTilesX) numTilesX = imgWidth / width;
            if (imgHeight / height > numTilesY) numTilesY = imgHeight / height;
            tiles = new Rectangle[numTilesX * numTilesY];
            TileSize = width;
            for (int y = 0; y < numTilesY; y++) {
                for (int x = 0; x < numTilesX; x++) {
                    int idx = x + y * numTilesX;
                    tiles[idx] = new Rectangle((x * TileSize) + (leftOffset) * (x + 1), y * TileSize, width, height);
                }
            }
        }

        public void Refresh()
        {
            // Assigning the key to itself runs its setter, which reloads the texture from disk
            // with the current key.
            transpartentKey = transpartentKey;
        }
    }

    public struct TileInstance {
        /// <summary>
        /// Global index across all sets of a UniformTileSet, which DrawTiles maps back to a set and
        /// a rectangle.
        /// </summary>
        public int TileIndex;
        public float X;
        public float Y;
        public float Z;
        public float W;
        public float H;
        public int Collision;
    }
}
