using System;
using System.ComponentModel;

namespace AVIndexer
{
    /// <summary>
    /// Shows a person as "family name, given name" and lets the grid expand it to edit both.
    /// </summary>
    internal class PersonConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value is Person)
                return ((Person)value).ToString();
            else
                return base.ConvertTo(context, culture, value, destType);
        }
    }
}
