/*
 * Extends Object2D with an Owner name. ToString turns every ┴ in the base text into | and appends
 * Owner and ┴. FromString parses from index 0 into DropItem, ignores its other two arguments and
 * always returns true.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;

    public class Spell : Object2D
    {

        public string Owner;

        #region public object Clone()
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion
        #region public override bool FromString(string _s, int _arrayStartNum, ref List<Object2D> _notused)
        public override bool FromString(string _s, int _arrayStartNum, ref List<Object2D> _notused)
        {
            base.FromString(_s, 0, ref this.DropItem);

            return true;
        }
        #endregion

        #region public override string ToString()
        public override string ToString()
        {
            // Base text "a┴b┴" with Owner "Mage" gives "a|b|Mage┴".
            return base.ToString().Replace("┴", "|") + this.Owner + "┴";
        }
        #endregion

    }
}
