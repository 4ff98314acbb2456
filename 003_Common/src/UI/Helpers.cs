using System.Drawing;

namespace Common.UI
{
    /// <summary>Hit tests for the pointer.</summary>
    public class MouseCollision
    {
        /// <summary>True when the point lies in the rectangle (right and bottom edges excluded).</summary>
        public bool MouseHit(Point mouse, Rectangle area)
        {
            return area.Contains(mouse);
        }
    }

    /// <summary>Names for the placement of things in the game window.</summary>
    public static class GameWindow
    {
        public enum Align
        {
            Left,
            Right,
            Center
        }
    }
}

namespace Common.EditorClasses
{
    /// <summary>Names for new dialogs and controls.</summary>
    public class Names
    {
        /// <summary>
        /// The name itself when no dialog or control of the interface has it, else the name with
        /// the lowest free number after it (UIScripted's rule).
        /// </summary>
        public string New(string name)
        {
            return Engine.Interface.UniqueName(name);
        }
    }
}
