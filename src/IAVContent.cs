using System.Collections.Generic;

namespace AVIndexer
{
    /// <summary>
    /// The audiovisual content of a digital object: its media and the creation they record.
    /// </summary>
    public interface IAVContent
    {
        Creation Creation { get; }
        List<IAVMedia> GetMediaList();
        void Load();
        void Save();
    }
}
