using System.Drawing;

namespace AVIndexer.Properties
{
    /// <summary>
    /// The program's images: blank 16x16 placeholder icons.
    /// </summary>
    internal static class Resources
    {
        internal static Image Folder
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Image Solution
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
