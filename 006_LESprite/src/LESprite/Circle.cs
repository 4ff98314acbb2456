using System;
using System.Drawing;

namespace LESprite
{
    public class Circle
    {
        public Point location;
        private int radius;

        /// <summary>
        /// Makes a new circle sprite
        /// </summary>
        /// <param name="x">X Position of the middle of the circle.</param>
        /// <param name="y">Y Position of the middle of the circle.</param>
        /// <param name="_radius">Radius of the circle.</param>
        public Circle(int x, int y, int _radius)
        {
            Location = new Point(x, y);
            Radius = _radius;
        }

        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public int Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        #region Other
        /// <summary>
        /// Writes "x, y, radius" with spaces. Parse accepts this because Convert.ToInt32 allows
        /// surrounding white space.
        /// </summary>
        public override string ToString()
        {
            return "" + this.Location.X + ", " + this.Location.Y + ", " + this.Radius;
        }

        public static Circle Parse(string s)
        {
            try
            {

                // Fields past the third are ignored.
                string[] fields = s.Split(',');
                return new Circle(
                    Convert.ToInt32(fields[0]),
                    Convert.ToInt32(fields[1]),
                    Convert.ToInt32(fields[2]));
            }
            catch
            {
                // Any failure, including null, too few fields or bad numbers, surfaces as this
                // plain Exception and the original error is dropped.
                throw new Exception("Unsuccessful Match.");
            }
        }
        #endregion
    }
}
