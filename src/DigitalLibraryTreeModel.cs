/*
 * Supplies the Aga tree view with a flat list of collection nodes: only the empty root path has
 * children, and every node below it is a leaf. Children are built fresh from the repository on
 * each GetChildren call. Assigning Repository raises StructureChanged, so the view asks for them
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Aga.Controls.Tree;

namespace AVIndexer
{
    /// <summary>
    /// Tree model over a library: with Filter.Collections its roots are the library's collections,
    /// read again each time the tree asks for them.
    /// </summary>
    public class DigitalLibraryTreeModel : ITreeModel
    {
        public enum Filter
        {
            Collections
        }

        /// <summary>
        /// A collection of the library, shown with its PID and label.
        /// </summary>
        public class CollectionNode
        {
            /// <summary>
            /// One shared resource image serves as the icon for every node.
            /// </summary>
            private static Image _icon = Properties.Resources.Folder;
            private string _pid;
            private string _label;

            public CollectionNode(string pid, string label)
            {
                _pid = pid;
                _label = label;
            }

            public string PID
            {
                get { return _pid; }
            }

            public string Label
            {
                get { return _label; }
            }

            public Image Icon
            {
                get { return _icon; }
            }
        }

        private Filter _filter;
        private IAVRepository _repository;

        public DigitalLibraryTreeModel(Filter filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Setting it rebuilds the tree.
        /// </summary>
        public IAVRepository Repository
        {
            get { return _repository; }
            set
            {
                _repository = value;
                OnStructureChanged();
            }
        }

        public IEnumerable GetChildren(TreePath treePath)
        {
            List<CollectionNode> list = new List<CollectionNode>();
            // A non-empty path, a missing repository or another filter yields an empty list, never
            // null.
            if (treePath.IsEmpty() && _repository != null && _filter == Filter.Collections)
            {
                foreach (DigitalObject collection in _repository.GetCollectionList())
                {
                    list.Add(new CollectionNode(collection.Id, collection.Label));
                }
            }
            return list;
        }

        public bool IsLeaf(TreePath treePath)
        {
            // Only the root can expand: a collection node at depth one is a leaf, which matches
            // GetChildren listing nothing below it.
            return !treePath.IsEmpty();
        }

        /// <summary>
        /// StructureChanged is the only one of these four events raised here; the other three are
        /// declared to satisfy ITreeModel.
        /// </summary>
        public event EventHandler<TreeModelEventArgs> NodesChanged;
        public event EventHandler<TreeModelEventArgs> NodesInserted;
        public event EventHandler<TreeModelEventArgs> NodesRemoved;
        public event EventHandler<TreePathEventArgs> StructureChanged;

        public void OnStructureChanged()
        {
            if (StructureChanged != null)
                StructureChanged(this, new TreePathEventArgs());
        }
    }
}
