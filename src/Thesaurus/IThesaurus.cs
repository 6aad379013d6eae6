using System.Collections.Generic;

namespace AVIndexer.Thesaurus
{
    /// <summary>
    /// A thesaurus seen as keywords: one for each label of each concept, with the concept's URI as
    /// its Id.
    /// </summary>
    public interface IThesaurus
    {
        List<AVKeyword> GetKeywordList();
    }
}
