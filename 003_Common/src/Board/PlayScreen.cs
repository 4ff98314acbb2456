using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Common
{
    /// <summary>
    /// The part of the board on screen: the camera, the zoom and the upper-left corner, and the
    /// tiles that corner and the screen size make visible.
    /// </summary>
    public static class PlayScreen
    {
        /// <summary>
        /// The camera scripts move.
        /// </summary>
        public static Camera Camera = new Camera();
        /// <summary>
        /// How many screen pixels a board pixel takes. Board locations are kept scaled by it.
        /// </summary>
        public static float Zoom = 1;
        /// <summary>
        /// The zoom the board is drawn with; set together with Zoom.
        /// </summary>
        public static float ZoomPass = 1;
        /// <summary>
        /// The board point (scaled by the zoom) at the upper-left corner of the screen.
        /// </summary>
        public static PointF UpperLeft;
        /// <summary>
        /// The tiles on screen (in tiles, within the board); empty with no map.
        /// </summary>
        public static Rectangle Visible { get; private set; }

        /// <summary>
        /// The screen size: the back buffer's, or the window's while the back buffer follows the
        /// window (size 0) or before a device exists. Empty without a framework.
        /// </summary>
        public static Size ScreenSize
        {
            get
            {
                Framework framework = Engine.Framework;
                if (framework == null)
                {
                    return Size.Empty;
                }
                if (framework.DeviceSettings != null && framework.DeviceSettings.presentParams != null && framework.DeviceSettings.presentParams.BackBufferWidth > 0)
                {
                    return new Size(framework.DeviceSettings.presentParams.BackBufferWidth, framework.DeviceSettings.presentParams.BackBufferHeight);
                }
                return framework.Window != null ? framework.Window.ClientSize : Size.Empty;
            }
        }

        /// <summary>
        /// Works out the visible tiles from UpperLeft, Zoom and the view size (Offset.Width wide
        /// when set). With tile size 32, zoom 1, UpperLeft (40, 0) and a 100x64 view it gives
        /// columns 1 to 4 and rows 0 to 1.
        /// </summary>
        public static void UpdateVisible()
        {
            GameBoard board = Engine.GameBoard;
            float tile = board.TileSize * Zoom;
            Size screen = ScreenSize;
            int width = Offset.Width > 0 ? Offset.Width : screen.Width;
            if (tile <= 0 || board.Size.Width <= 0 || board.Size.Height <= 0)
            {
                Visible = Rectangle.Empty;
                return;
            }
            int left = Math.Max(0, (int)Math.Floor(UpperLeft.X / tile));
            int top = Math.Max(0, (int)Math.Floor(UpperLeft.Y / tile));
            int right = Math.Min(board.Size.Width, (int)Math.Ceiling((UpperLeft.X + width) / tile));
            int bottom = Math.Min(board.Size.Height, (int)Math.Ceiling((UpperLeft.Y + screen.Height) / tile));
            Visible = right > left && bottom > top ? Rectangle.FromLTRB(left, top, right, bottom) : Rectangle.Empty;
        }
    }

    /// <summary>
    /// Where the board sits in the window: its left and top in pixels, and its width.
    /// </summary>
    public static class Offset
    {
        public static int Left;
        public static int Top;
        public static int Width;
    }

    /// <summary>
    /// The tile grid drawn over the board when Display is on (an editor setting).
    /// </summary>
    public static class BoardGrid
    {
        public static bool Display;
        static Texture cell;
        static int cellSize;

        /// <summary>
        /// Makes the grid cell for the framework's device: one tile with its top and left edges
        /// drawn. Called when the device is reset.
        /// </summary>
        public static void Init(Framework framework)
        {
            cellSize = Math.Max(1, Engine.GameBoard.TileSize);
            using (Bitmap bitmap = new Bitmap(cellSize, cellSize))
            {
                Color line = LESprite.StyleSettings.Style.RenderAreaGridColor;
                for (int i = 0; i < cellSize; i++)
                {
                    bitmap.SetPixel(i, 0, line);
                    bitmap.SetPixel(0, i, line);
                }
                if (cell != null)
                {
                    cell.Dispose();
                }
                cell = new Texture(framework.Device, bitmap, Usage.None, Pool.Managed);
            }
        }

        /// <summary>
        /// Draws a grid cell on every visible tile.
        /// </summary>
        internal static void Draw(Sprite sprite)
        {
            if (cell == null)
            {
                return;
            }
            GameBoard board = Engine.GameBoard;
            float scale = PlayScreen.ZoomPass * board.TileSize / cellSize;
            sprite.Transform = Matrix.Scaling(scale, scale, 1);
            Rectangle source = new Rectangle(0, 0, cellSize, cellSize);
            Rectangle visible = PlayScreen.Visible;
            for (int x = visible.Left; x < visible.Right; x++)
            {
                for (int y = visible.Top; y < visible.Bottom; y++)
                {
                    PointF p = board.TileToScreen(x, y);
                    sprite.Draw(cell, source, Vector3.Empty, new Vector3(p.X / scale, p.Y / scale, 0), Color.White);
                }
            }
        }
    }
}
