namespace AVIndexer.DL
{
    /// <summary>
    /// A library of digital objects and their datastreams; an empty pid lets the library choose
    /// one.
    /// </summary>
    public interface IDigitalLibrary : IAVRepository
    {
        DigitalObject Get(string pid);
        void Delete(string pid);
        DigitalObject Create(string pid, string label);
        string GetDataStreamContent(string pid, string dsId);
        void modifyDatastream(string pid, string dsId, byte[] content);
        void addDatastream(string pid, string dsId, string controlGroup, string dsLocation, string[] altIDs,
            string dsLabel, bool versionable, string dsState, string formatURI, string checksumType,
            string checksum, string mimeType, string logMessage, byte[] content);
    }
}
