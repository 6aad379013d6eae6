/*
 * Abstract base giving annotation kinds a shared id and language field.
 */
namespace AVIndexer
{
    public abstract class AVAnnotation
    {
        public string Id;
        public string Language;
    }
}
