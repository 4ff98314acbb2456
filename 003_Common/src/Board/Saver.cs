using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// Writes Engine.GameBoard as a map file in the format Loader describes.
    /// </summary>
    public class Saver : IDisposable
    {
        StreamWriter writer;
        string path;

        /// <summary>
        /// Writes the map to root\sub\mapName, making the folders it needs.
        /// </summary>
        public void saveLevel(string _root, string _sub, string _mapName)
        {
            path = Path.Combine(Path.Combine(_root, _sub), _mapName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            writer = new StreamWriter(path, false, new UTF8Encoding(false));
            write(writer, Engine.GameBoard);
            writer.Dispose();
            writer = null;
        }

        /// <summary>
        /// Removes what a failed save left half written.
        /// </summary>
        public void Dispose()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
                File.Delete(path);
            }
        }

        static string text(int _value)
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }

        static void write(TextWriter _out, GameBoard _board)
        {
            _out.WriteLine("[Map]");
            _out.WriteLine("TileSize=" + text(_board.TileSize));
            _out.WriteLine("Size=" + text(_board.Size.Width) + "," + text(_board.Size.Height));
            _out.WriteLine("Layers=" + text(_board.LayerCount));
            _out.WriteLine("MoveMode=" + Engine.MapProperties.MoveMode);
            _out.WriteLine("BackgroundColor=" + text(Engine.MapProperties.BackgroundColor.ToArgb()));

            // The player's tile, the way event markers find tiles (locations are zoomed).
            float side = _board.TileSize * PlayScreen.Zoom;
            _out.WriteLine("[Start]");
            _out.WriteLine("Tile=" + text((int)Math.Floor(_board.Player.Location.X / side)) + "," + text((int)Math.Floor(_board.Player.Location.Y / side)));
            _out.WriteLine("Layer=" + text(_board.Player.Layer));

            _out.WriteLine("[TileSets]");
            foreach (LESprite.TileTexture set in _board.TileSets.tileTex)
            {
                _out.WriteLine("TileSet=" + set.FileName + "|" + text(set.TranspartentKey));
            }

            _out.WriteLine("[Background]");
            _out.WriteLine("File=" + _board.BackgroundFile);

            _out.WriteLine("[Tiles]");
            StringBuilder row = new StringBuilder();
            for (int layer = 0; layer < _board.LayerCount; layer++)
            {
                for (int y = 0; y < _board.Size.Height; y++)
                {
                    row.Length = 0;
                    for (int x = 0; x < _board.Size.Width; x++)
                    {
                        BoardTile tile = _board.Tile[x, y];
                        // An animated tile is stored as the tile its animation started from.
                        row.Append(x == 0 ? "" : " ").Append(text(tile.OrginalLayer[layer] != BoardTile.NotCaptured ? tile.OrginalLayer[layer] : tile.Layer[layer]));
                    }
                    _out.WriteLine(text(layer + 1) + "," + text(y) + "=" + row);
                }
            }

            // Map files hold unzoomed pixels: the events are written at zoom 1, then zoomed back.
            float zoom = PlayScreen.Zoom;
            _board.Events.Refresh(zoom, 1);
            _out.WriteLine("[Events]");
            _out.WriteLine("Events=" + _board.Events.ToString());
            _board.Events.Refresh(1, zoom);

            _out.WriteLine("[Objects3D]");
            foreach (string line in Engine.Sence.Objects.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                _out.WriteLine("Object=" + line);
            }
        }
    }
}
