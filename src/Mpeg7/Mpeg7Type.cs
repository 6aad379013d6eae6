/*
 * Maps an MPEG-7 description onto nested classes that XmlSerializer reads and writes, and converts
 * between TimeSpan and MPEG-7 duration and time-point strings. A document is an Mpeg7Type holding
 * descriptions. Each description goes down through a content entity and audiovisual content to a
 * media segment, whose TemporalDecomposition holds further segments of the same class. Parse turns
 * XML text into this tree and ToBytes writes it back as indented UTF-8; both use one static
 * serializer built for the root type. The time helpers are separate from the tree: they produce
 * and read the strings stored in MediaTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace AVIndexer.Mpeg7
{
    /// <summary>
    /// The part of an MPEG-7 description that the program writes and reads back: one audiovisual
    /// content per media, with its format, locator, time, creation and annotated segments.
    /// </summary>
    [XmlRoot("Mpeg7", Namespace = Mpeg7Type.Namespace)]
    [XmlType("Mpeg7Type", Namespace = Mpeg7Type.Namespace)]
    public class Mpeg7Type
    {
        /// <summary>
        /// Default namespace for every element; ToBytes binds it to the empty prefix, so elements
        /// are written without a prefix.
        /// </summary>
        public const string Namespace = "urn:mpeg:mpeg7:schema:2001";

        /// <summary>
        /// Each entry becomes one Description element, whose xsi:type attribute names the concrete
        /// class.
        /// </summary>
        [XmlElement("Description")]
        public List<CompleteDescriptionType> Description = new List<CompleteDescriptionType>();

        #region Types
        /// <summary>
        /// The XmlInclude lets the serializer write and read a ContentEntityType through a field
        /// typed as this abstract class; a subclass not listed here cannot be serialized.
        /// </summary>
        [XmlInclude(typeof(ContentEntityType))]
        [XmlType("CompleteDescriptionType", Namespace = Mpeg7Type.Namespace)]
        public abstract class CompleteDescriptionType
        {
        }

        [XmlType("ContentEntityType", Namespace = Mpeg7Type.Namespace)]
        public class ContentEntityType : CompleteDescriptionType
        {
            [XmlElement("MultimediaContent")]
            public List<MultimediaContentType> MultimediaContent = new List<MultimediaContentType>();
        }

        /// <summary>
        /// Works like CompleteDescriptionType: AudioVisualType is the only kind of content the
        /// serializer knows here.
        /// </summary>
        [XmlInclude(typeof(AudioVisualType))]
        [XmlType("MultimediaContentType", Namespace = Mpeg7Type.Namespace)]
        public abstract class MultimediaContentType
        {
        }

        [XmlType("AudioVisualType", Namespace = Mpeg7Type.Namespace)]
        public class AudioVisualType : MultimediaContentType
        {
            /// <summary>
            /// The whole media; its parts hang below it in TemporalDecomposition.
            /// </summary>
            public MediaSegmentType AudioVisual;
        }

        /// <summary>
        /// An audiovisual segment: the whole media (AudioVisual) or a part of it
        /// (AudioVisualSegment, which has no media information, locator or creation).
        /// </summary>
        [XmlType("AudioVisualSegmentType", Namespace = Mpeg7Type.Namespace)]
        public class MediaSegmentType
        {
            /// <summary>
            /// Written as an attribute; if left null, the attribute is omitted.
            /// </summary>
            [XmlAttribute("id")]
            public string id;
            public MediaInformationType MediaInformation;
            public MediaLocatorType MediaLocator;
            public CreationInformationType CreationInformation;
            [XmlElement("TextAnnotation")]
            public List<TextAnnotationType> TextAnnotation = new List<TextAnnotationType>();
            /// <summary>
            /// Both strings use the formats that MediaTimePoint and MediaDuration below produce.
            /// </summary>
            public MediaTimeType MediaTime;
            /// <summary>
            /// Recursive: each child segment may carry its own decomposition.
            /// </summary>
            public TemporalDecompositionType TemporalDecomposition;
        }

        [XmlType("MediaInformationType", Namespace = Mpeg7Type.Namespace)]
        public class MediaInformationType
        {
            [XmlElement("MediaProfile")]
            public List<MediaProfileType> MediaProfile = new List<MediaProfileType>();
        }

        [XmlType("MediaProfileType", Namespace = Mpeg7Type.Namespace)]
        public class MediaProfileType
        {
            public MediaFormatType MediaFormat;
        }

        [XmlType("MediaFormatType", Namespace = Mpeg7Type.Namespace)]
        public class MediaFormatType
        {
            public ControlledTermUseType Content;
            public ControlledTermUseType FileFormat;
        }

        [XmlType("ControlledTermUseType", Namespace = Mpeg7Type.Namespace)]
        public class ControlledTermUseType
        {
            [XmlAttribute("href")]
            public string href;
            public TextualType Name;

            /// <summary>
            /// XmlSerializer needs a parameterless constructor to build the object while reading.
            /// </summary>
            public ControlledTermUseType() { }

            /// <summary>
            /// The name gets a null language, so the written Name element has no xml:lang.
            /// </summary>
            public ControlledTermUseType(string href, string name)
            {
                this.href = href;
                Name = new TextualType(null, name);
            }
        }

        [XmlType("TextualType", Namespace = Mpeg7Type.Namespace)]
        public class TextualType
        {
            /// <summary>
            /// Putting the attribute in the XML namespace makes it serialize as xml:lang.
            /// </summary>
            [XmlAttribute("lang", Namespace = XmlNamespace)]
            public string lang;
            [XmlText]
            public string Text;

            public TextualType() { }

            public TextualType(string lang, string text)
            {
                this.lang = lang;
                Text = text;
            }
        }

        [XmlType("MediaLocatorType", Namespace = Mpeg7Type.Namespace)]
        public class MediaLocatorType
        {
            public string MediaUri;
        }

        [XmlType("MediaTimeType", Namespace = Mpeg7Type.Namespace)]
        public class MediaTimeType
        {
            public string MediaTimePoint;
            public string MediaDuration;
        }

        [XmlType("TemporalDecompositionType", Namespace = Mpeg7Type.Namespace)]
        public class TemporalDecompositionType
        {
            [XmlElement("AudioVisualSegment")]
            public List<MediaSegmentType> AudioVisualSegment = new List<MediaSegmentType>();
        }

        /// <summary>
        /// Keyword and free-text annotations, in the order they were made.
        /// </summary>
        [XmlType("TextAnnotationType", Namespace = Mpeg7Type.Namespace)]
        public class TextAnnotationType
        {
            /// <summary>
            /// The element name follows each item's runtime type: TextualType becomes
            /// FreeTextAnnotation and KeywordAnnotationType becomes KeywordAnnotation. Reading
            /// rebuilds the same types in document order. An item of any other type makes
            /// serialization throw.
            /// </summary>
            [XmlElement("FreeTextAnnotation", typeof(TextualType))]
            [XmlElement("KeywordAnnotation", typeof(KeywordAnnotationType))]
            public List<object> Items = new List<object>();
            [XmlAttribute("type")]
            public string type;
            [XmlAttribute("lang", Namespace = XmlNamespace)]
            public string lang;
        }

        [XmlType("KeywordAnnotationType", Namespace = Mpeg7Type.Namespace)]
        public class KeywordAnnotationType
        {
            [XmlElement("Keyword")]
            public List<TextualType> Keyword = new List<TextualType>();
            [XmlAttribute("lang", Namespace = XmlNamespace)]
            public string lang;
        }

        [XmlType("CreationInformationType", Namespace = Mpeg7Type.Namespace)]
        public class CreationInformationType
        {
            public CreationType Creation;
        }

        [XmlType("CreationType", Namespace = Mpeg7Type.Namespace)]
        public class CreationType
        {
            [XmlElement("Title")]
            public List<TextualType> Title = new List<TextualType>();
            [XmlElement("Creator")]
            public List<CreatorType> Creator = new List<CreatorType>();
            [XmlElement("CreationCoordinates")]
            public List<CreationCoordinatesType> CreationCoordinates = new List<CreationCoordinatesType>();
        }

        [XmlType("CreatorType", Namespace = Mpeg7Type.Namespace)]
        public class CreatorType
        {
            public ControlledTermUseType Role;
            public AgentType Agent;
        }

        /// <summary>
        /// A creator's Agent is written with xsi:type PersonType or OrganizationType, chosen from
        /// the object's class.
        /// </summary>
        [XmlInclude(typeof(PersonType)), XmlInclude(typeof(OrganizationType))]
        [XmlType("AgentType", Namespace = Mpeg7Type.Namespace)]
        public abstract class AgentType
        {
        }

        [XmlType("PersonType", Namespace = Mpeg7Type.Namespace)]
        public class PersonType : AgentType
        {
            public PersonNameType Name;
        }

        [XmlType("PersonNameType", Namespace = Mpeg7Type.Namespace)]
        public class PersonNameType
        {
            public string GivenName;
            public string FamilyName;
        }

        [XmlType("OrganizationType", Namespace = Mpeg7Type.Namespace)]
        public class OrganizationType : AgentType
        {
            public string Name;
        }

        [XmlType("CreationCoordinatesType", Namespace = Mpeg7Type.Namespace)]
        public class CreationCoordinatesType
        {
            public PlaceType Location;
            public TimeType Date;
        }

        [XmlType("PlaceType", Namespace = Mpeg7Type.Namespace)]
        public class PlaceType
        {
            public string Name;
            public string Region;
            public PostalAddressType PostalAddress;
            public ElectronicAddressType ElectronicAddress;
        }

        [XmlType("ElectronicAddressType", Namespace = Mpeg7Type.Namespace)]
        public class ElectronicAddressType
        {
            public string Telephone;
            public string Email;
        }

        [XmlType("PostalAddressType", Namespace = Mpeg7Type.Namespace)]
        public class PostalAddressType
        {
            /// <summary>
            /// Each line becomes its own AddressLine element.
            /// </summary>
            [XmlElement("AddressLine")]
            public List<string> AddressLine = new List<string>();
            public string PostingIdentifier;
        }

        [XmlType("TimeType", Namespace = Mpeg7Type.Namespace)]
        public class TimeType
        {
            public string TimePoint;
        }
        #endregion

        /// <summary>
        /// The namespace bound to the xml prefix; attributes placed in it come out as xml:lang.
        /// </summary>
        private const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";
        /// <summary>
        /// Built once because constructing an XmlSerializer generates code for the whole type tree;
        /// Parse and ToBytes share it.
        /// </summary>
        private static XmlSerializer _serializer = new XmlSerializer(typeof(Mpeg7Type));

        /// <summary>
        /// Deserializes a whole document; malformed XML, or a root other than Mpeg7 in the MPEG-7
        /// namespace, makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        public static Mpeg7Type Parse(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (Mpeg7Type)_serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes the MPEG-7 namespace as the default and declares xsi on the root, which the
        /// xsi:type attributes of the abstract fields need.
        /// </summary>
        public byte[] ToBytes()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", Namespace);
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            using (MemoryStream stream = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // UTF8Encoding(false) leaves out the byte-order mark, so the bytes begin with the
                // XML declaration.
                settings.Encoding = new UTF8Encoding(false);
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    _serializer.Serialize(writer, this, namespaces);
                }
                // Read only after the using block has disposed the writer, which flushes its
                // buffered output into the stream.
                return stream.ToArray();
            }
        }

        #region Times
        /// <summary>
        /// Groups are 1 days, 2 hours, 3 minutes, 4 seconds, 5 counted parts (N) and 6 parts per
        /// second (F). Every part is optional, so "P" alone matches and gives zero.
        /// </summary>
        private static Regex _duration = new Regex(
            @"^P(?:(\d+)D)?(?:T(?:(\d+)H)?(?:(\d+)M)?(?:(\d+)S)?(?:(\d+)N)?)?(?:(\d+)F)?$");
        /// <summary>
        /// Not anchored, so it finds the first T followed by digits anywhere and skips a leading
        /// date. Groups are 1 hours, 2 minutes, 3 seconds, 4 counted parts and 5 parts per second.
        /// </summary>
        private static Regex _timePoint = new Regex(
            @"T(\d+)(?::(\d+)(?::(\d+)(?::(\d+))?)?)?(?:F(\d+))?");

        /// <summary>
        /// An MPEG-7 media duration, such as PT1H2M3S, PT0H3M12S500N1000F (500 of 1000 parts of a
        /// second) or P1DT2H.
        /// </summary>
        public static System.TimeSpan TimeSpan(string mediaDuration)
        {
            // Example: "PT0H3M12S500N1000F" gives 0 hours, 3 minutes, 12 seconds and 500 of 1000
            // parts, so 3 minutes 12.5 seconds. Missing parts count as zero.
            Match m = _duration.Match(mediaDuration.Trim());
            if (!m.Success)
                throw new FormatException(String.Format("Durata MPEG-7 non valida: '{0}'", mediaDuration));
            // The TimeSpan constructor carries overflowing units, so PT90M becomes 1 hour 30
            // minutes.
            return new System.TimeSpan(Int(m, 1), Int(m, 2), Int(m, 3), Int(m, 4))
                + Fraction(m.Groups[5], m.Groups[6]);
        }

        /// <summary>
        /// The time of an MPEG-7 media time point such as T00:01:05:500F1000; a date before the T
        /// is not read.
        /// </summary>
        public static System.TimeSpan TimeSpanOfTimePoint(string mediaTimePoint)
        {
            // Unlike TimeSpan, this input is not trimmed, and the unanchored regex ignores
            // surrounding text. Example: "T00:01:05:500F1000" gives 1 minute 5 seconds plus
            // 500/1000, so 65.5 seconds.
            Match m = _timePoint.Match(mediaTimePoint);
            if (!m.Success)
                throw new FormatException(String.Format("Punto temporale MPEG-7 non valido: '{0}'", mediaTimePoint));
            // Days are zero here; hours above 23 roll over into days inside TimeSpan.
            return new System.TimeSpan(0, Int(m, 1), Int(m, 2), Int(m, 3)) + Fraction(m.Groups[4], m.Groups[5]);
        }

        /// <summary>
        /// Hours are total whole hours, so days fold into them: 1 day 2 hours 3.045 seconds becomes
        /// "PT26H0M3S45N1000F". The fraction is always milliseconds over 1000, which TimeSpan reads
        /// back exactly; ticks below a millisecond are dropped.
        /// </summary>
        public static string MediaDuration(System.TimeSpan ts)
        {
            return String.Format("PT{0}H{1}M{2}S{3}N1000F", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
        }

        public static string MediaTimePoint(System.TimeSpan ts)
        {
            // Hours, minutes and seconds are padded to two digits, milliseconds are not: 1:05.045
            // becomes "T00:01:05:45F1000", which still reads back as 45/1000.
            return String.Format("T{0:00}:{1:00}:{2:00}:{3}F1000", (int)ts.TotalHours, ts.Minutes, ts.Seconds, ts.Milliseconds);
        }

        /// <summary>
        /// A group that took no part in the match counts as 0; more digits than an int holds make
        /// int.Parse throw OverflowException.
        /// </summary>
        private static int Int(Match m, int group)
        {
            return m.Groups[group].Success ? int.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// N parts of F in a second; without F the parts are not counted.
        /// </summary>
        private static System.TimeSpan Fraction(Group n, Group f)
        {
            // Without both N and F, or with F equal to 0, the fraction is zero, which also
            // prevents a division by zero.
            if (!n.Success || !f.Success || long.Parse(f.Value) == 0)
                return System.TimeSpan.Zero;
            // Multiplying before dividing keeps precision: 500 parts of 1000 give 500 × 10,000,000
            // / 1000 = 5,000,000 ticks, half a second.
            return System.TimeSpan.FromTicks(long.Parse(n.Value) * System.TimeSpan.TicksPerSecond / long.Parse(f.Value));
        }
        #endregion
    }
}
