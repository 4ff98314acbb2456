namespace Common.Class
{
    /// <summary>
    /// Float helpers for board arithmetic.
    /// </summary>
    public static class MathEx
    {
        /// <summary>
        /// The smallest whole number not below the value, as a float (2.1 gives 3, -2.9 gives -2).
        /// </summary>
        public static float Ceiling(float value)
        {
            return (float)System.Math.Ceiling(value);
        }
    }
}
