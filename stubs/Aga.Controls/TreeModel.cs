// Stand-in for the TreeViewAdv library (Aga.Controls), which no package registry serves: the tree
// model types that AVIndexer uses, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
    public interface ITreeModel
    {
        IEnumerable GetChildren(TreePath treePath);
        bool IsLeaf(TreePath treePath);
        event EventHandler<TreeModelEventArgs> NodesChanged;
        event EventHandler<TreeModelEventArgs> NodesInserted;
        event EventHandler<TreeModelEventArgs> NodesRemoved;
        event EventHandler<TreePathEventArgs> StructureChanged;
    }

    /// <summary>The objects from a root down to a node; the empty path stands for the roots.</summary>
    public class TreePath
    {
        private readonly object[] _path;

        public static readonly TreePath Empty = new TreePath();

        public TreePath() { _path = new object[0]; }

        public TreePath(object node) { _path = new object[] { node }; }

        public TreePath(object[] path) { _path = path; }

        public TreePath(TreePath parent, object node)
        {
            _path = new object[parent._path.Length + 1];
            parent._path.CopyTo(_path, 0);
            _path[_path.Length - 1] = node;
        }

        public object[] FullPath { get { return _path; } }

        public object LastNode { get { return _path.Length > 0 ? _path[_path.Length - 1] : null; } }

        public bool IsEmpty() { return _path.Length == 0; }
    }

    public class TreePathEventArgs : EventArgs
    {
        private readonly TreePath _path;

        public TreePathEventArgs() { _path = TreePath.Empty; }

        public TreePathEventArgs(TreePath path) { _path = path ?? TreePath.Empty; }

        public TreePath Path { get { return _path; } }
    }

    public class TreeModelEventArgs : TreePathEventArgs
    {
        private readonly object[] _children;

        public TreeModelEventArgs(TreePath parent, object[] children) : base(parent) { _children = children; }

        public object[] Children { get { return _children; } }
    }

    /// <summary>A node of a TreeModel; NotifyModel tells the model that its values changed.</summary>
    public class Node
    {
        private readonly NodeCollection _nodes;
        internal TreeModel Model;

        public Node() { _nodes = new NodeCollection(this); }

        public Node Parent { get; internal set; }

        public Collection<Node> Nodes { get { return _nodes; } }

        protected void NotifyModel()
        {
            TreeModel model = FindModel();
            if (model != null && Parent != null)
                model.OnNodesChanged(model.GetPath(Parent), new object[] { this });
        }

        internal TreeModel FindModel()
        {
            Node node = this;
            while (node.Parent != null)
                node = node.Parent;
            return node.Model;
        }

        private class NodeCollection : Collection<Node>
        {
            private readonly Node _owner;

            public NodeCollection(Node owner) { _owner = owner; }

            protected override void InsertItem(int index, Node item)
            {
                item.Parent = _owner;
                base.InsertItem(index, item);
                TreeModel model = _owner.FindModel();
                if (model != null)
                    model.OnNodesInserted(model.GetPath(_owner), new object[] { item });
            }

            protected override void RemoveItem(int index)
            {
                Node item = this[index];
                base.RemoveItem(index);
                item.Parent = null;
                TreeModel model = _owner.FindModel();
                if (model != null)
                    model.OnNodesRemoved(model.GetPath(_owner), new object[] { item });
            }

            protected override void SetItem(int index, Node item)
            {
                RemoveItem(index);
                InsertItem(index, item);
            }

            protected override void ClearItems()
            {
                Node[] items = new Node[Count];
                CopyTo(items, 0);
                base.ClearItems();
                foreach (Node item in items)
                    item.Parent = null;
                TreeModel model = _owner.FindModel();
                if (model != null && items.Length > 0)
                    model.OnNodesRemoved(model.GetPath(_owner), items);
            }
        }
    }

    /// <summary>A model whose roots are the children of an invisible root node.</summary>
    public class TreeModel : ITreeModel
    {
        private readonly Node _root = new Node();

        public TreeModel() { _root.Model = this; }

        public Collection<Node> Nodes { get { return _root.Nodes; } }

        public TreePath GetPath(Node node)
        {
            List<object> list = new List<object>();
            for (; node != null && node != _root; node = node.Parent)
                list.Insert(0, node);
            return new TreePath(list.ToArray());
        }

        private Node FindNode(TreePath path)
        {
            return path.IsEmpty() ? _root : path.LastNode as Node;
        }

        public IEnumerable GetChildren(TreePath treePath)
        {
            Node node = FindNode(treePath);
            return node != null ? (IEnumerable)node.Nodes : new Node[0];
        }

        public bool IsLeaf(TreePath treePath)
        {
            Node node = FindNode(treePath);
            return node == null || node.Nodes.Count == 0;
        }

        public event EventHandler<TreeModelEventArgs> NodesChanged;
        public event EventHandler<TreeModelEventArgs> NodesInserted;
        public event EventHandler<TreeModelEventArgs> NodesRemoved;
        public event EventHandler<TreePathEventArgs> StructureChanged;

        internal void OnNodesChanged(TreePath parent, object[] children)
        {
            if (NodesChanged != null) NodesChanged(this, new TreeModelEventArgs(parent, children));
        }

        internal void OnNodesInserted(TreePath parent, object[] children)
        {
            if (NodesInserted != null) NodesInserted(this, new TreeModelEventArgs(parent, children));
        }

        internal void OnNodesRemoved(TreePath parent, object[] children)
        {
            if (NodesRemoved != null) NodesRemoved(this, new TreeModelEventArgs(parent, children));
        }

        public void OnStructureChanged()
        {
            if (StructureChanged != null) StructureChanged(this, new TreePathEventArgs());
        }
    }
}
