/*
 * Lets a property grid edit a Circle as one line of text. It adds string to the conversions the
 * expandable base offers, sends a string read back to Circle.Parse, and writes a Circle out with
 * its ToString. Every other case falls to ExpandableObjectConverter, which also lets the grid
 * unfold the Circle's own properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LESprite
{
    /// <summary>
    /// Shows a Circle in a property grid as "x, y, r" and reads it back the same way, through
    /// Circle.ToString and Circle.Parse.
    /// </summary>
    public class CircleConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any string goes to Parse, and an exception from it is not caught here.
            if (value is string)
                return Circle.Parse((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Circle)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
