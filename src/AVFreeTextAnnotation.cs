/*
 * Annotation carrying one free-text string alongside the inherited id and language.
 */
namespace AVIndexer
{
    public class AVFreeTextAnnotation : AVAnnotation
    {
        public string Text;

        /// <summary>
        /// Leaves all three fields null.
        /// </summary>
        public AVFreeTextAnnotation() { }

        public AVFreeTextAnnotation(string id, string text, string language)
        {
            Id = id;
            Text = text;
            Language = language;
        }

    }
}
