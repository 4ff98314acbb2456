/*
 * Converts vectors between the DirectX and XNA types, parses floats the same way on any machine
 * locale, and builds random vectors.
 */
using System;
using G=Microsoft.Xna.Framework;
using Microsoft.DirectX;
using System.Windows.Forms;
using System.Linq.Expressions;

namespace Common.Class
{
    public class ConvertEx
    {
        public static Vector3 ToVector3(G.Vector3 xnaVector3)
        {
            return new Vector3(xnaVector3.X, xnaVector3.Y, xnaVector3.Z);
        }
        public static G.Vector3 ToVector3(Vector3 dxVector3)
        {
            return new G.Vector3(dxVector3.X, dxVector3.Y, dxVector3.Z);
        }
        public static float ToFloat(string v)
        {
            // With the invariant culture, "1.5" always means one and a half. Parentheses mean
            // negative, so "(2.5)" gives -2.5, and "1e3" gives 1000.
            return (float)double.Parse(v, System.Globalization.NumberStyles.AllowLeadingSign |
                            System.Globalization.NumberStyles.AllowDecimalPoint |
                            System.Globalization.NumberStyles.AllowParentheses |
                            System.Globalization.NumberStyles.AllowExponent,
                            System.Globalization.CultureInfo.InvariantCulture);
        }
        public static G.Vector3 ToVector3Random(Random random, G.Vector3 v)
        {
            v.X = toward(random, v.X);
            v.Y = toward(random, v.Y);
            v.Z = toward(random, v.Z);
            return v;
        }
        /// <summary>A random value from 0 towards the bound, of either sign, in hundredths.</summary>
        static float toward(Random random, float bound)
        {
            // The upper bound is exclusive. Bound 1.234 gives hundredths 123 and values from 0 to
            // 1.22, bound -0.5 gives -0.50 to -0.01, and a bound under 0.01 in size gives 0.
            int hundredths = (int)(bound * 100);
            return random.Next(Math.Min(0, hundredths), Math.Max(0, hundredths)) / 100.0f;
        }
    }
}
