using System.Collections.Generic;

namespace AVIndexer
{
    /// <summary>
    /// A content model of a library; ToString is what the combo boxes show.
    /// </summary>
    public interface IAVModel
    {
        string Id { get; }
    }

    public interface IAVRepository
    {
        List<IAVModel> GetModelList();

        /// <summary>
        /// The collections: objects whose DC has dc:type "collection".
        /// </summary>
        List<DigitalObject> GetCollectionList();
    }
}
