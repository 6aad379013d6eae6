/*
 * Declares the single member a digital object exposes: its Id string.
 */
namespace AVIndexer.DL
{
    public interface IDigitalObject
    {
        string Id { get; }
    }
}
