/*
 * Stores an integer per tile of a fixed-size grid and converts it to and from comma-separated
 * text. Both conversions walk x in the outer loop and y in the inner one, so ToString output read
 * back by FromString restores the grid when the sizes match. The value 1 fills blanks and any
 * missing or unparsable entries.
 */
using System;

namespace DataEditor.Class
{
    public class MapCollision
    {
        public int[,] Tile;

        /// <summary>
        /// The grid size is fixed here; without _setBlank every tile starts at 0.
        /// </summary>
        public MapCollision(int _sizeX, int _sizeY, bool _setBlank)
        {
            Tile = new int[_sizeX, _sizeY];

            if (_setBlank)
            {
                SetBlank();
            }
        }

        public void SetBlank()
        {
            for (var x = 0; x < Tile.GetLength(0); x++)
            {
                for (var y = 0; y < Tile.GetLength(1); y++)
                {
                    Tile[x, y] = 1;
                }
            }
        }

        public string FromString
        {
            set
            {
                // Text of length 0 or 1 fills the whole grid with 1 instead of being parsed.
                if (value.Length > 1)
                {
                    var parts = value.Split(",".ToCharArray());
                    var index = 0;
                    for (var x = 0; x < Tile.GetLength(0); x++)
                    {
                        for (var y = 0; y < Tile.GetLength(1); y++)
                        {
                            var parsed = 0;
                            // Entries past the end, or non-numeric ones, become 1; surplus
                            // entries, such as the empty one after ToString's trailing comma, are
                            // ignored.
                            if (parts.Length > index && int.TryParse(parts[index], out parsed))
                            {
                                Tile[x, y] = parsed;
                            }
                            else
                            {
                                Tile[x, y] = 1;
                            }

                            index++;
                        }
                    }
                }
                else
                {
                    for (var x = 0; x < Tile.GetLength(0); x++)
                    {
                        for (var y = 0; y < Tile.GetLength(1); y++)
                        {
                            Tile[x, y] = 1;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            var result = "";

            for (var x = 0; x < Tile.GetLength(0); x++)
            {
                for (var y = 0; y < Tile.GetLength(1); y++)
                {
                    // A 2x2 grid with Tile[0,0]=0, Tile[0,1]=1, Tile[1,0]=1, Tile[1,1]=0 yields
                    // "0,1,1,0,".
                    result += Tile[x, y];
                    result += ",";
                }
            }

            return result;
        }
    }
}
