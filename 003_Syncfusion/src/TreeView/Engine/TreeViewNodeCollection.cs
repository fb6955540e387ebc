using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents a collection of <see cref="TreeViewNode"/>: the root nodes, or the child nodes of one node.
    /// Changes of its nodes and of its descendants' collections are raised here and on every ancestor collection.
    /// </summary>
    public class TreeViewNodeCollection : ObservableCollection<TreeViewNode>, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewNodeCollection"/> class.
        /// </summary>
        /// <param name="parentNode">The node owning the collection, null for the root nodes.</param>
        internal TreeViewNodeCollection(TreeViewNode parentNode = null)
        {
            this.ParentNode = parentNode;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property of a node, or of its content, changes.
        /// </summary>
        internal event TreeViewNodePropertyChangedEventHandler NodePropertyChanged;

        /// <summary>
        /// Occurs when the nodes of this collection or of a descendant collection change.
        /// </summary>
        internal event TreeViewNodeChildNodesCollectionChangedEventHandler NodeCollectionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the items the nodes were made from.
        /// </summary>
        public IEnumerable ChildItems { get; internal set; }

        /// <summary>
        /// Gets the node owning the collection, null for the root nodes.
        /// </summary>
        internal TreeViewNode ParentNode { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Stops following the nodes' contents, down the whole tree.
        /// </summary>
        public void Dispose()
        {
            this.ChildItems = null;
            foreach (var node in this)
            {
                node.UnSubscribeContentPropertyChange();
                node.ChildNodes.Dispose();
            }
        }

        internal void RaiseNodePropertyChanged(TreeViewNode node, PropertyChangeNotificationSource source, PropertyChangedEventArgs e)
        {
            this.NodePropertyChanged?.Invoke(node, source, e);
            this.ParentNode?.OwnerCollection?.RaiseNodePropertyChanged(node, source, e);
        }

        private void RaiseNodeCollectionChanged(TreeViewNode parentNode, int count, NotifyCollectionChangedEventArgs e)
        {
            this.NodeCollectionChanged?.Invoke(parentNode, count, e);
            this.ParentNode?.OwnerCollection?.RaiseNodeCollectionChanged(parentNode, count, e);
        }

        protected override void InsertItem(int index, TreeViewNode item)
        {
            item.OwnerCollection = this;
            base.InsertItem(index, item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            this.RaiseNodeCollectionChanged(this.ParentNode, this.Count, e);
        }

        #endregion
    }
}
