/*
 * Holds a two-dimensional point as a pair of floats, kept in private fields behind read/write X
 * and Y properties, and marked serializable and COM-visible.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Common.Class
{
    /// <summary>
    /// Point equivelent using floats
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public struct PointFloat
    {
        private float x;
        private float y;

        [Description("Max Random value on the y position.")]
        public float X
        {
            get { return x; }
            set { x = value; }
        }

        [Description("Max Random value on the y position.")]
        public float Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}
