using System;
using System.Drawing;
using GlobalizedPropertyGrid;

namespace Common.Class
{
    /// <summary>
    /// A named thing placed on the board: its pixel location, the layer it lives on, its colour
    /// and group. Shown in the property grid with translated names.
    /// </summary>
    [Serializable]
    public class ObjectBase : GlobalizedObject
    {
        protected internal PointF location;
        string name = "";
        int layer = 1;
        Color color = Color.White;
        string group = "";

        [GlobalizedCategory("Design")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The board layer, counted from 1 (tile layer index + 1).
        /// </summary>
        [GlobalizedCategory("Design")]
        public int Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        [GlobalizedCategory("Design")]
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        [GlobalizedCategory("Design")]
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        /// <summary>
        /// The upper-left corner in board pixels.
        /// </summary>
        [GlobalizedCategory("Orientation")]
        public virtual PointF Location
        {
            get { return location; }
            set { location = value; }
        }
    }

    /// <summary>
    /// A placed thing that also has a size in pixels.
    /// </summary>
    [Serializable]
    public class ObjectBaseResize : ObjectBase
    {
        protected internal Size size;

        [GlobalizedCategory("Orientation")]
        public virtual Size Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}
