using Microsoft.DirectX;
using System.Drawing.Design;
using Microsoft.Xna.Framework;
using GlobalizedPropertyGrid;
using System.ComponentModel;

namespace LESprite
{
    public class CirArea : GlobalizedObject
    {
        public Rectangle right, middle, displayUVW;
        public Circle cir;

        #region Properties

        private string eventP;
        [DisplayName("Event")]
        public string Event
        {
            get { return eventP; }
            set { eventP = value; }
        }

        [DisplayName("Circle")]
        [TypeConverter(typeof(CircleConverter))]
        public Circle Cir
        {
            get { return cir; }
            set { cir = value; }
        }

        #endregion

        #region constructor
        /// <summary>
        /// Makes a new circle area with an event.
        /// </summary>
        /// <param name="x">X cord</param>
        /// <param name="y">y cord</param>
        /// <param name="_radius">Radius of the circle.</param>
        /// <param name="_event">Event of the area.</param>
        public CirArea(int x, int y, int _radius, string _event)
        {
            Cir = new Circle(x, y, _radius);
            Event = _event;
        }
        #endregion


        /// <summary>
        /// Sets the area's edit rectangles
        /// </summary>
        /// <param name="_location">Location in the level</param>
        /// <param name="zoom">Zoom modifier.</param>
        public void setCirs(Microsoft.Xna.Framework.Vector2 _location, float zoom)
        {
            // The display
            // Sets the displayed vectors to the correct location by changing the UVWpoints on the position.
            displayUVW = new Microsoft.Xna.Framework.Rectangle((int)_location.X + (int)(this.Cir.Location.X * zoom),
                (int)_location.Y + (int)(this.Cir.Location.Y * zoom), (int)(this.Cir.Radius * zoom), (int)(this.Cir.Radius * zoom));

            // Width and height are the radius times zoom, each part truncated separately. Location
            // (10, 20), center (5, 5), radius 20 and zoom 2 give displayUVW (20, 30, 40, 40).
            int newX = displayUVW.X + (displayUVW.Width - 6);

            // 6 by 6 handles: middle is centered on the circle's center at (17, 27); right has
            // left edge 54, so its right edge sits at center plus radius, 60.
            middle = new Microsoft.Xna.Framework.Rectangle(displayUVW.X - 3, displayUVW.Y - 3, 6, 6);
            right = new Microsoft.Xna.Framework.Rectangle(newX, displayUVW.Y - 3, 6, 6);
        }
    }
}
