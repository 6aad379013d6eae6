/*
 * Annotation over a keyword list; each PutKeyword call leaves the list holding only the given
 * keyword.
 */
using System.Collections.Generic;

namespace AVIndexer
{
    public class AVKeywordAnnotation : AVAnnotation
    {
        private List<AVKeyword> _keywordList = new List<AVKeyword>();

        public AVKeywordAnnotation() { }

        public AVKeywordAnnotation(string id, string language)
        {
            Id = id;
            Language = language;
        }

        /// <summary>
        /// Returns the live list, so a caller's changes alter this annotation.
        /// </summary>
        public List<AVKeyword> GetKeywordList()
        {
            return _keywordList;
        }

        public void PutKeyword(AVKeyword keyword)
        {
            // Clearing first drops earlier keywords, so a second call replaces rather than
            // appends.
            _keywordList.Clear();
            _keywordList.Add(keyword);
        }
    }
}
