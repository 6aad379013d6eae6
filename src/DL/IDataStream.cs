using System.IO;

namespace AVIndexer.DL
{
    /// <summary>
    /// A datastream seen as media: where it is, its type and what is known of it.
    /// </summary>
    public interface IDataStream
    {
        string Id { get; }
        string Url { get; set; }
        string MimeType { get; set; }
        object Info { get; set; }
        Stream Stream { get; }
    }
}
