/*
 * Records one selected tile as tile and tile set IDs plus two points; the parameterless
 * constructor sets all four fields to zero.
 */
using Microsoft.Xna.Framework;

namespace DataEditor.Class
{
    public class SelectionBox
    {
        public Point SelectionBoxes;
        public Point Coordinates;
        public int TileID;
        public int TileSetID;

        /// <summary>
        /// The parameter order differs from the field order: the tile ID comes before the
        /// coordinates.
        /// </summary>
        public SelectionBox(Point _selectionBoxes, int _tileID, Point _coordinates, int _tileSetId)
        {
            SelectionBoxes = _selectionBoxes;
            TileID = _tileID;
            Coordinates = _coordinates;
            TileSetID = _tileSetId;
        }

        public SelectionBox()
        {
            SelectionBoxes = new Point(0, 0);
            TileID = 0;
            Coordinates = new Point(0, 0);
            TileSetID = 0;
        }
    }
}
