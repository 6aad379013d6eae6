using System;

namespace AVIndexer
{
    /// <summary>
    /// A resource of a project referred to by its URI, such as a thesaurus file.
    /// </summary>
    public class DigitalResource : SolutionFileReference
    {
        public DigitalResource(string uri) : base(new Uri(uri))
        {
        }

        public Uri Uri
        {
            get { return new Uri(Text); }
        }
    }
}
