using System.ComponentModel;
using System.Drawing;
using GlobalizedPropertyGrid;

namespace LESprite
{
    /// <summary>
    /// A rectangular collision area with its event; the rectangle sibling of CirArea in a
    /// CollisionAreaObj.
    /// </summary>
    public class RecArea : GlobalizedObject
    {
        private string eventP;
        [DisplayName("Event")]
        public string Event
        {
            get { return eventP; }
            set { eventP = value; }
        }

        private Rectangle rec;
        [DisplayName("Rectangle")]
        public Rectangle Rec
        {
            get { return rec; }
            set { rec = value; }
        }

        public RecArea(int x, int y, int _width, int _height, string _event)
        {
            Rec = new Rectangle(x, y, _width, _height);
            Event = _event;
        }
    }
}
