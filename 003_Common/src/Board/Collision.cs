using System.Drawing;

namespace Common.Class
{
    /// <summary>
    /// Overlap tests between movers and board objects.
    /// </summary>
    public class Collision
    {
        /// <summary>
        /// True when the circle and the rectangle overlap. Strict like the rectangle test of
        /// Events.Collision: shapes that only touch do not count.
        /// </summary>
        public bool CircleVsRectangle(PointF centre, float radius, RectangleF rect)
        {
            if (centre.X > rect.Left && centre.X < rect.Right && centre.Y > rect.Top && centre.Y < rect.Bottom)
            {
                return true;
            }
            // Distance from the centre to the nearest point of the rectangle.
            float dx = centre.X < rect.Left ? rect.Left - centre.X : (centre.X > rect.Right ? centre.X - rect.Right : 0);
            float dy = centre.Y < rect.Top ? rect.Top - centre.Y : (centre.Y > rect.Bottom ? centre.Y - rect.Bottom : 0);
            return dx * dx + dy * dy < radius * radius;
        }
    }
}
