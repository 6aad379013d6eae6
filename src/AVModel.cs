using System;

namespace AVIndexer
{
    /// <summary>
    /// A content model of a library: the PID of its object and its label.
    /// </summary>
    public class AVModel : IAVModel
    {
        private string _id;
        private string _label;

        public AVModel(string id, string label)
        {
            _id = id;
            _label = label;
        }

        public string Id
        {
            get { return _id; }
        }

        public string Label
        {
            get { return _label; }
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(_label) ? _id : String.Format("{0} ({1})", _label, _id);
        }
    }
}
