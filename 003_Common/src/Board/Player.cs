using System.Collections.Generic;
using System.Drawing;

namespace Common
{
    /// <summary>
    /// The player on the board: where it stands, on which layer and in which state, and the
    /// windows it has open.
    /// </summary>
    public class Player : ScriptedClass
    {
        /// <summary>
        /// Upper-left corner in board pixels (scaled by the zoom, like everything on the board).
        /// </summary>
        public PointF location;
        int layer = 1;
        string state = "Default";

        /// <summary>
        /// The backpack windows, the front one last.
        /// </summary>
        public Backpacks Backpacks = new Backpacks();
        /// <summary>
        /// The dialog IDs of the player's equipment windows.
        /// </summary>
        public List<int> Equipment = new List<int>();
        /// <summary>
        /// The dialog IDs of the player's spell book windows.
        /// </summary>
        public List<int> SpellBooks = new List<int>();

        public PointF Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// The board layer the player walks on, counted from 1.
        /// </summary>
        public int Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        /// <summary>
        /// The name of the player's state (one of the game's states); events change it.
        /// </summary>
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Puts the player at a pixel location.
        /// </summary>
        public void SetLocation(int _x, int _y)
        {
            location = new PointF(_x, _y);
        }
    }

    /// <summary>
    /// The player's open backpack windows.
    /// </summary>
    public class Backpacks
    {
        public List<Common.UI.Containers.Backpack> Container = new List<Common.UI.Containers.Backpack>();

        public void Clear()
        {
            Container.Clear();
        }
    }
}
