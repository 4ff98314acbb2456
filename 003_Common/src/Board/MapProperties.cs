using System;
using System.Drawing;

namespace Common.Class.EditorClasses
{
    /// <summary>
    /// Settings of the loaded map that are not tiles or objects. Stored in the map file.
    /// </summary>
    [Serializable]
    public class MapProperties
    {
        /// <summary>
        /// How the camera behaves when the player is moved by an event.
        /// </summary>
        public enum CameraMoveModes
        {
            /// <summary>The camera goes to the player.</summary>
            Follow,
            /// <summary>The camera stays where it is.</summary>
            Fixed
        }

        public CameraMoveModes MoveMode { get; set; } = CameraMoveModes.Follow;

        /// <summary>
        /// The colour the frame is cleared to before the board is drawn.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Black;
    }
}
