/*
 * Wraps a Uri for display: Text shows its absolute form, and setting Text parses a new Uri.
 */
using System;

namespace AVIndexer
{
    public class SolutionFileReference
    {
        #region Private fields
        Uri _uri;
        System.Drawing.Image _icon;
        #endregion

        #region Public properties
        public String Text
        {
            get { return _uri.AbsoluteUri; }
            // new Uri(value) needs an absolute URI string; a relative one throws
            // UriFormatException.
            set { _uri = new Uri(value); }
        }
        public System.Drawing.Image Icon
        {
            get { return _icon; }
        }
        #endregion
        #region Construction
        public SolutionFileReference(Uri uri)
        {
            _uri = uri;
        }
        #endregion
    }
}
