/*
 * A creator agent that is an organization, identified only by a name that the property grid shows
 * and edits.
 */
using System.ComponentModel;

namespace AVIndexer
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Organization : Agent
    {
        private string _name;

        public Organization(string name)
        {
            _name = name;
        }

        [DisplayName("Nome")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The grid shows this name as the row's collapsed text.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }
}
