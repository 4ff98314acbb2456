/*
 * Keeps an owner object and a list of collision areas, rectangles (RecArea) and circles (CirArea),
 * and converts that list to and from text. MakeString joins the areas with '►' and writes each one
 * as five 'Φ'-separated fields. FromString splits the text the same way and rebuilds the list. A
 * height field of -1 marks a circle.
 */
using System;
using System.Collections.Generic;

namespace LESprite
{
    public class CollisionAreaObj
    {
        public object Parent;

        public CollisionAreaObj(object _parent)
        {
            Parent = _parent;
        }


        private List<object> area = new List<object>();

        public void FromString(string _s)
        {
            string[] str = _s.Split(new char[] { '►' });
            // Clearing first makes each call replace the held areas rather than add to them.
            area.Clear();


            for (int i = 0; i < str.Length; i++)
            {

                // Pieces without a 'Φ' are skipped; this includes the single empty piece that
                // splitting "" produces, so empty text yields an empty list.
                if (str[i].Contains("Φ"))
                {
                    string[] split = str[i].Split(new char[] { 'Φ' });


                    // Example: "10Φ20Φ5Φ-1Φhit" becomes a CirArea at 10,20 with radius 5.
                    // "10Φ20Φ30Φ40Φhit" becomes a RecArea 30 wide and 40 high.
                    if (Convert.ToInt32(split[3]) != -1)
                    {
                        area.Add(new RecArea(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]), Convert.ToInt32(split[3]), split[4]));
                    }
                    else
                    {
                        area.Add(new CirArea(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]),
                            Convert.ToInt32(split[2]), split[4]));
                    }

                }
            }
        }

        public string MakeString()
        {
            string _str = "";
            for (int i = 0; i < area.Count; i++)
            {
                // The separator goes only between entries, so FromString gets back the same number
                // of pieces as there are areas.
                if (i != 0)
                {
                    _str += "►";
                }

                /* All Object types
                 * 0 int X,
                 * 1 int Y,
                 * 2 int rectangle width, or the circle's radius,
                 * 3 int rectangle height, or -1 for the circles
                 * 4 event,
                */

                if (area[i].GetType() == typeof(RecArea))
                {
                    RecArea temp = area[i] as RecArea;

                    _str += temp.Rec.X + "Φ" + temp.Rec.Y + "Φ" + temp.Rec.Width + "Φ" + temp.Rec.Height + "Φ" + temp.Event;
                }
                else
                {
                    CirArea circ = area[i] as CirArea;
                    // Circles put -1 in the height field, which is how FromString tells them apart
                    // from rectangles.
                    _str += circ.Cir.Location.X + "Φ" + circ.Cir.Location.Y + "Φ" + circ.Cir.Radius + "Φ-1Φ" + circ.Event;
                }
            }
            return _str;
        }

        public List<object> Area
        {
            get { return area; }
            set { area = value; }
        }

        public override string ToString()
        {
            // Returns a fixed label, not the contents; MakeString produces the serialized form.
            return "@Collection";
        }

    }
}
