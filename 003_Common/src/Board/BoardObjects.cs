using System.Collections.Generic;
using System.Drawing;

namespace Common
{
    /// <summary>
    /// Something standing on the board at a pixel location on a layer.
    /// </summary>
    public class BoardObject
    {
        public string Name = "";
        /// <summary>
        /// Upper-left corner in board pixels (scaled by the zoom).
        /// </summary>
        public PointF Location;
        /// <summary>
        /// The board layer, counted from 1.
        /// </summary>
        public int Layer = 1;

        /// <summary>
        /// Moves the location from the last zoom to the new one, as Events.Refresh does for
        /// events: (100, 40) from zoom 2 to zoom 3 gives (150, 60).
        /// </summary>
        public static void Rescale(IEnumerable<BoardObject> objects, float last, float zoom)
        {
            foreach (BoardObject o in objects)
            {
                if (o != null)
                {
                    o.Location = new PointF(Class.MathEx.Ceiling(o.Location.X / last) * zoom, Class.MathEx.Ceiling(o.Location.Y / last) * zoom);
                }
            }
        }
    }

    /// <summary>
    /// A non-player character: a board object drawn with an animated sprite.
    /// </summary>
    public class Actor : BoardObject
    {
        public LESprite.Animated Sprite;
    }

    /// <summary>
    /// The actors on the board; an actor's ID is its list position.
    /// </summary>
    public class Actors : ScriptedClass
    {
        public List<Actor> Actor = new List<Actor>();

        public void Refresh(float last, float zoom)
        {
            BoardObject.Rescale(Actor, last, zoom);
        }
    }

    /// <summary>
    /// The items lying on the board.
    /// </summary>
    public class Items : ScriptedClass
    {
        public List<BoardObject> Item = new List<BoardObject>();

        public void Refresh(float last, float zoom)
        {
            BoardObject.Rescale(Item, last, zoom);
        }
    }

    /// <summary>
    /// The particle emitters placed on the board.
    /// </summary>
    public class Emitters
    {
        public List<BoardObject> Emitter = new List<BoardObject>();

        public void Refresh(float last, float zoom)
        {
            BoardObject.Rescale(Emitter, last, zoom);
        }
    }

    /// <summary>
    /// The way points of the board's paths.
    /// </summary>
    public class Paths
    {
        public List<BoardObject> Path = new List<BoardObject>();

        public void Refresh(float last, float zoom)
        {
            BoardObject.Rescale(Path, last, zoom);
        }
    }
}
