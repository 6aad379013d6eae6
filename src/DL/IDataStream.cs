namespace AVIndexer.DL
{
    /// <summary>
    /// A datastream seen as media: where it is and its type.
    /// </summary>
    public interface IDataStream
    {
        string Url { get; }
        string MimeType { get; }
    }
}
