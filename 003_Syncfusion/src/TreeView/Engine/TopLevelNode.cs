using System.Collections.Generic;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents the top of the tree: the rows shown, that is the root nodes and, under every expanded node, its child nodes.
    /// </summary>
    internal class TopLevelNode
    {
        #region Fields

        private readonly TreeCollectionView collectionView;

        private readonly List<TreeViewNode> rows = new List<TreeViewNode>();

        private bool isDirty = true;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TopLevelNode"/> class.
        /// </summary>
        /// <param name="collectionView">The collection view whose nodes are shown.</param>
        internal TopLevelNode(TreeCollectionView collectionView)
        {
            this.collectionView = collectionView;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rows must be walked again before the next read.
        /// </summary>
        internal bool ResetCache { get; set; }

        /// <summary>
        /// Gets the rows shown, top to bottom.
        /// </summary>
        internal IReadOnlyList<TreeViewNode> Rows
        {
            get
            {
                if (this.isDirty || this.ResetCache)
                {
                    this.rows.Clear();
                    this.AddRows(this.collectionView.Nodes);
                    this.isDirty = false;
                    this.ResetCache = false;
                }
                return this.rows;
            }
        }

        /// <summary>
        /// Marks the rows as changed.
        /// </summary>
        internal void SetDirty()
        {
            this.isDirty = true;
        }

        /// <summary>
        /// Gets the row index of a node: -1 for null (above the root nodes) and for a node not shown.
        /// </summary>
        internal int IndexOf(TreeViewNode node)
        {
            if (node == null)
                return -1;
            var shown = this.Rows;
            for (int i = 0; i < shown.Count; i++)
            {
                if (shown[i] == node)
                    return i;
            }
            return -1;
        }

        private void AddRows(TreeViewNodeCollection nodes)
        {
            if (nodes == null)
                return;
            foreach (var node in nodes)
            {
                this.rows.Add(node);
                if (node.IsExpanded)
                    this.AddRows(node.ChildNodes);
            }
        }
    }
}
