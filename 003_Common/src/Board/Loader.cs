using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// Loads a map file into Engine.GameBoard; ThreadController runs LoadLevel on its own thread.
    /// </summary>
    /// <remarks>
    /// The map file (written by Saver) is UTF-8 text made of sections. A section starts with a
    /// line "[Name]"; the lines after it are "Key=Value" (split at the first '='). Blank lines,
    /// unknown sections and unknown keys are skipped, so a later section (such as one for 3D
    /// objects) does not disturb older readers. Numbers are invariant.
    /// <code>
    /// [Map]
    /// TileSize=32                 tile width and height in pixels
    /// Size=20,15                  board width and height in tiles
    /// Layers=2                    tile layers per tile
    /// MoveMode=Follow             MapProperties.CameraMoveModes name
    /// BackgroundColor=-16777216   ARGB
    /// [Start]
    /// Tile=2,3                    the player's start tile, used when no zone-in tile is given
    /// Layer=1
    /// [TileSets]
    /// TileSet=tiles.png|-65281    image file|colour key; one line per set, in index order
    /// [Background]
    /// File=sky.png                picture stretched behind the board
    /// [Tiles]
    /// 1,0=0 1 1 -1 ...            layer (from 1),row = the global tile index of each column; -1 = none
    /// [Events]
    /// Events=...                  Events.ToString(), one line
    /// [Objects3D]
    /// Object=0|cube|cube.x|0,0,0|0,0,0|1,1,1|False   one line of Objects.ToString() each, in order
    /// </code>
    /// A map with 3D objects plays as a 3D game (GameType.GameBegin): the scene is updated and drawn.
    /// </remarks>
    public class Loader
    {
        public string filename;
        /// <summary>
        /// The tile the player starts on; below 0, the map's own start tile.
        /// </summary>
        public int zoneInIndexX;
        public int zoneInIndexY;
        /// <summary>
        /// The layer the player starts on; below 1, the map's own start layer.
        /// </summary>
        public int ZoneInlayer;
        /// <summary>
        /// True when the file is a copy saved in play (the Temp folder) rather than the game's own.
        /// </summary>
        public bool OverrideResource;
        public bool IsEditor;

        // The editor's controls, handed over by ThreadController in the Editor state. The editor is
        // not part of this code, so nothing here fills them.
        public TrackBar vScrollBar1;
        public TrackBar hScrollBar1;
        public ContextMenuStrip contextItem;
        public ContextMenuStrip contextDropItem;
        public ContextMenuStrip contextNPC;
        public ContextMenuStrip contextSong;
        public ContextMenuStrip contextEffect;
        public ContextMenuStrip contextEmitter;
        public ContextMenuStrip ContextPath;
        public ContextMenuStrip contextTileSetSettings;
        public TabControl tcTileSets;
        public ToolStripProgressBar progressBar;
        public MouseEventHandler mouseDown;
        public MouseEventHandler mouseMove;
        public MouseEventHandler mouseUp;
        public PaintEventHandler paint;
        public PropertyGrid propertiesGrid;
        public static TreeView tvMap;
        public static TreeView tvProject;

        /// <summary>
        /// Reads the map file's sections: section name to its key/value lines, in file order.
        /// </summary>
        public static Dictionary<string, List<KeyValuePair<string, string>>> ReadSections(string _filename)
        {
            Dictionary<string, List<KeyValuePair<string, string>>> sections = new Dictionary<string, List<KeyValuePair<string, string>>>();
            List<KeyValuePair<string, string>> current = null;
            foreach (string line in File.ReadAllLines(_filename))
            {
                if (line.StartsWith("[") && line.EndsWith("]") && line.IndexOf('=') < 0)
                {
                    string name = line.Substring(1, line.Length - 2);
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new List<KeyValuePair<string, string>>();
                        sections.Add(name, current);
                    }
                }
                else if (current != null && line.IndexOf('=') > 0)
                {
                    int split = line.IndexOf('=');
                    current.Add(new KeyValuePair<string, string>(line.Substring(0, split), line.Substring(split + 1)));
                }
            }
            return sections;
        }

        static string value(Dictionary<string, List<KeyValuePair<string, string>>> _sections, string _section, string _key, string _default)
        {
            List<KeyValuePair<string, string>> lines;
            if (_sections.TryGetValue(_section, out lines))
            {
                foreach (KeyValuePair<string, string> line in lines)
                {
                    if (line.Key == _key)
                    {
                        return line.Value;
                    }
                }
            }
            return _default;
        }

        static int number(string _text)
        {
            return int.Parse(_text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        static Point pair(string _text)
        {
            string[] parts = _text.Split(',');
            return new Point(number(parts[0]), number(parts[1]));
        }

        /// <summary>
        /// Thread entry: loads the map, puts the player on the zone-in tile and layer, and puts the
        /// engine in play. The board is swapped in at once, so an update or draw never sees half
        /// of it. A failure is reported and leaves the board as it was.
        /// </summary>
        public void LoadLevel()
        {
            try
            {
                Dictionary<string, List<KeyValuePair<string, string>>> map = ReadSections(filename);

                int tileSize = number(value(map, "Map", "TileSize", "32"));
                Point size = pair(value(map, "Map", "Size", "0,0"));
                int layerCount = number(value(map, "Map", "Layers", "1"));
                Class.EditorClasses.MapProperties.CameraMoveModes moveMode = (Class.EditorClasses.MapProperties.CameraMoveModes)Enum.Parse(typeof(Class.EditorClasses.MapProperties.CameraMoveModes), value(map, "Map", "MoveMode", "Follow"));
                Color backgroundColor = Color.FromArgb(number(value(map, "Map", "BackgroundColor", Color.Black.ToArgb().ToString(CultureInfo.InvariantCulture))));

                BoardTile[,] tiles = new BoardTile[size.X, size.Y];
                for (int x = 0; x < size.X; x++)
                {
                    for (int y = 0; y < size.Y; y++)
                    {
                        tiles[x, y] = new BoardTile(layerCount);
                    }
                }
                List<KeyValuePair<string, string>> rows;
                if (map.TryGetValue("Tiles", out rows))
                {
                    foreach (KeyValuePair<string, string> row in rows)
                    {
                        Point at = pair(row.Key);
                        string[] indices = row.Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int x = 0; x < indices.Length && x < size.X; x++)
                        {
                            tiles[x, at.Y].Layer[at.X - 1] = number(indices[x]);
                        }
                    }
                }

                Microsoft.DirectX.Direct3D.Device device = Engine.Framework != null ? Engine.Framework.Device : null;
                LESprite.UniformTileSet tileSets = new LESprite.UniformTileSet();
                List<KeyValuePair<string, string>> sets;
                if (map.TryGetValue("TileSets", out sets))
                {
                    foreach (KeyValuePair<string, string> set in sets)
                    {
                        string[] parts = set.Value.Split('|');
                        int key = parts.Length > 1 ? number(parts[1]) : 0;
                        Microsoft.DirectX.Direct3D.Texture texture = loadTexture(device, parts[0], key);
                        LESprite.TileTexture tileTexture = new LESprite.TileTexture();
                        tileTexture.texture = texture;
                        tileTexture.ProjectPathMediaSafe = Engine.ProjectPathMediaSafe;
                        tileSets.AddUniformTileSet(tileTexture, texture.GetLevelDescription(0).Width, texture.GetLevelDescription(0).Height, tileSize, parts[0], key);
                    }
                }

                string backgroundFile = value(map, "Background", "File", "");
                LESprite.Picture background = null;
                if (backgroundFile.Length > 0)
                {
                    Microsoft.DirectX.Direct3D.Texture texture = loadTexture(device, backgroundFile, 0);
                    Size screen = PlayScreen.ScreenSize;
                    background = new LESprite.Picture(texture, 0, 0, texture.GetLevelDescription(0).Width, texture.GetLevelDescription(0).Height, screen.Width, screen.Height);
                }

                Point start = pair(value(map, "Start", "Tile", "0,0"));
                int startLayer = number(value(map, "Start", "Layer", "1"));
                string events = value(map, "Events", "Events", "");

                GameBoard board = Engine.GameBoard;
                lock (board.BoardKey)
                {
                    // Map files hold unzoomed pixels.
                    PlayScreen.Zoom = 1;
                    PlayScreen.ZoomPass = 1;
                    board.TileSize = tileSize;
                    board.Size = new Size(size.X, size.Y);
                    board.LayerCount = layerCount;
                    board.Tile = tiles;
                    board.TileSets = tileSets;
                    board.Background = background;
                    board.BackgroundFile = backgroundFile;
                    board.Events.FromString(events);
                    List<KeyValuePair<string, string>> objects;
                    List<string> objectLines = new List<string>();
                    if (map.TryGetValue("Objects3D", out objects))
                        foreach (KeyValuePair<string, string> line in objects)
                            if (line.Key == "Object")
                                objectLines.Add(line.Value);
                    Engine.Sence.Objects.FromString(string.Join("\n", objectLines.ToArray()));
                    Engine.MapProperties.MoveMode = moveMode;
                    Engine.MapProperties.BackgroundColor = backgroundColor;

                    int tileX = zoneInIndexX < 0 ? start.X : zoneInIndexX;
                    int tileY = zoneInIndexY < 0 ? start.Y : zoneInIndexY;
                    board.Player.SetLocation(tileX * tileSize, tileY * tileSize);
                    board.Player.Layer = ZoneInlayer < 1 ? startLayer : ZoneInlayer;

                    PlayScreen.UpperLeft = PointF.Empty;
                    if (moveMode != Class.EditorClasses.MapProperties.CameraMoveModes.Fixed && Engine.Framework != null && Engine.Framework.DeviceSettings != null)
                    {
                        PlayScreen.Camera.GotoPlayer();
                    }
                    PlayScreen.UpdateVisible();
                }

                Engine.PauseInput = false;
                if (!IsEditor)
                {
                    Engine.CurrentGameType = Engine.Sence.Objects.Object.Count > 0 ? Engine.GameType.GameBegin : Engine.GameType.World;
                    Engine.CurrentState = Engine.State.Inplay;
                }
            }
            catch (Exception e)
            {
                Engine.PauseInput = false;
                LEError.Catch.Error("The map \"" + filename + "\" could not be loaded.", e, true);
            }
        }

        /// <summary>
        /// Loads a map image: from the project's media folder in the editor, from the game's
        /// texture pack otherwise.
        /// </summary>
        Microsoft.DirectX.Direct3D.Texture loadTexture(Microsoft.DirectX.Direct3D.Device _device, string _file, int _key)
        {
            string file = IsEditor ? Path.Combine(Engine.ProjectPathMediaSafe, _file) : _file;
            int index = LESprite.TextureManager.LoadTexture(IsEditor, _device, file, _key);
            // A failed load hands back the blank placeholder (a missing editor file, entry 0); the check turns that into the error.
            if (index < 0 || !file.EndsWith(LESprite.TextureManager.Textures[index].FileName) || LESprite.TextureManager.Textures[index].Texture == null)
            {
                throw new FileNotFoundException("The image \"" + _file + "\" could not be loaded.", _file);
            }
            return LESprite.TextureManager.Textures[index].Texture;
        }
    }
}
