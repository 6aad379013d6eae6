/*
 * Declares an empty public class with no state and only a parameterless constructor.
 */
namespace AVIndexer
{
    public class Classification
    {
        public Classification()
        {
        }
    }
}
