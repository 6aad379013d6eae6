/*
 * Exposes a Creation's title list, creator list and coordinates as property-grid entries, and
 * supplies the converters that turn each value into a one-line summary. Each property carries
 * Category and DisplayName attributes and names its TypeConverter. Every converter derives from
 * ExpandableObjectConverter, so the grid can still expand the value into child rows, and only
 * overrides conversion to string. Any other target type, or a value of an unexpected type, falls
 * back to the base conversion. For the two collections, the child rows come from the collections'
 * own GetProperties in Creation.cs.
 */
using System;
using System.ComponentModel;

namespace AVIndexer
{
	public partial class Creation
	{
        /// <summary>
        /// Fields start as empty instances, so the getters return a usable object until a setter
        /// stores something else; the setters assign without any check.
        /// </summary>
        private TitleCollection _title = new TitleCollection();
        private CreatorCollection _creator = new CreatorCollection();
        private CreationCoordinates _creationCoordinates = new CreationCoordinates();

        #region Proprietà
        /// <summary>
        /// The grid shows the collapsed value through TitleCollectionConverter, e.g. "Titoli (2)"
        /// for two titles, and expands it into one row per title.
        /// </summary>
        [Category("Creazione"), DisplayName("Titolo"), TypeConverter(typeof(TitleCollectionConverter))]
        public TitleCollection Title
        {
            get { return _title; }
            set { _title = value; }
        }
        [Category("Creazione"), DisplayName("Creatore"), TypeConverter(typeof(CreatorCollectionConverter))]
        public CreatorCollection Creator
        {
            get { return _creator; }
            set { _creator = value; }
        }
        [Category("Creazione"), DisplayName("Coordinate"), TypeConverter(typeof(CreationCoordinatesConverter))]
        public CreationCoordinates CreationCoordinates
        {
            get { return _creationCoordinates; }
            set { _creationCoordinates = value; }
        }
        #endregion

        #region Convertitori
        internal class TitleCollectionConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                // Count is read at conversion time, so the summary follows adds and removes the
                // next time the grid repaints.
                if (destType == typeof(string) && value is TitleCollection)
                    return String.Format("Titoli ({0})", ((TitleCollection)value).Count);
                else
                    return base.ConvertTo(context, culture, value, destType);
            }
        }
        internal class CreatorCollectionConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                // An empty collection renders as "Creatori (0)".
                if (destType == typeof(string) && value is CreatorCollection)
                    return String.Format("Creatori ({0})", ((CreatorCollection)value).Count);
                else
                    return base.ConvertTo(context, culture, value, destType);
            }
        }
        internal class LangTextConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                // Language code in parentheses, then the text, e.g. Lang "it" and Text "Roma" give
                // "(it) Roma".
                if (destType == typeof(string) && value is LangText)
                {
                    LangText lt = (LangText)value;
                    return ("(" + lt.Lang + ") " + lt.Text);
                }
                else
                    return base.ConvertTo(context, culture, value, destType);
            }

        }
        internal class CreatorConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                if (destType == typeof(string) && value is Creator)
                {
                    Creator c = (Creator)value;
                    // AsPerson takes precedence; the organization's Name is used only when
                    // AsPerson is null.
                    string name = (c.AsPerson != null ? c.AsPerson.ToString() : c.AsOrganization.Name);
                    string role = "";
                    // A Role value outside these four cases leaves role empty, so the output ends
                    // in "()".
                    switch (c.Role)
                    {
                        case Role.Creator: role = "creatore"; break;
                        case Role.Interviewee: role = "intervistato"; break;
                        case Role.Interviewer: role = "intervistatore"; break;
                        case Role.Producer: role = "produttore"; break;
                    }
                    string result = name;
                    // The separating space is added only for a non-empty name: "X (produttore)"
                    // versus just "(creatore)" when the name is "".
                    if (result.Length > 0)
                        result += " ";
                    result += "(" + role + ")";
                    return result;
                }
                else
                    return base.ConvertTo(context, culture, value, destType);
            }

        }
        internal class CreationCoordinatesConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                // The summary text comes entirely from CreationCoordinates.ToString.
                if (destType == typeof(string) && value is CreationCoordinates)
                {
                    CreationCoordinates cc = (CreationCoordinates)value;
                    return cc.ToString();
                }
                else
                    return base.ConvertTo(context, culture, value, destType);
            }
        }
        internal class LocationConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                // Same pattern as the coordinates converter, delegating to Location.ToString.
                if (destType == typeof(string) && value is Location)
                {
                    Location l = (Location)value;
                    return l.ToString();
                }
                else
                    return base.ConvertTo(context, culture, value, destType);
            }
        }
        internal class PostalAddressConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                // Used by CreationCoordinates.PostalAddress; the text comes from
                // PostalAddress.ToString.
                if (destType == typeof(string) && value is PostalAddress)
                {
                    PostalAddress pa = (PostalAddress)value;
                    return pa.ToString();
                }
                else
                    return base.ConvertTo(context, culture, value, destType);
            }
        }
        #endregion
    }
    }
