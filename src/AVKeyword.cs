/*
 * Plain holder for one keyword string with its own id and language, separate from the annotation
 * hierarchy.
 */
namespace AVIndexer
{
    public class AVKeyword
    {
        public string Id;
        public string Keyword;
        public string Language;

        public AVKeyword(){}

        public AVKeyword(string id, string keyword, string language)
        {
            Id = id;
            Keyword = keyword;
            Language = language;
        }

    }
}
