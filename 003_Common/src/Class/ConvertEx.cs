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
        public static G.Vector3 ToVector3(Vector3 xnaVector3)
        {
            return new G.Vector3(xnaVector3.X, xnaVector3.Y, xnaVector3.Z);
        }
        public static float ToFloat(string v)
        {
            return (float)double.Parse(v, System.Globalization.NumberStyles.AllowLeadingSign |
                            System.Globalization.NumberStyles.AllowDecimalPoint |
                            System.Globalization.NumberStyles.AllowParentheses ,
                            System.Globalization.CultureInfo.InvariantCulture);
        }
        public static G.Vector3 ToVector3Random(Random random, G.Vector3 v)
        {
            v.X = random.Next((int)(v.X * 100)) / 100.0f;
            v.Y = random.Next((int)(v.Y * 100)) / 100.0f;
            v.Z = random.Next((int)(v.Z * 100)) / 100.0f;
            return v;
        }
    }
}
