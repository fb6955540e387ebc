using System.Collections;
using System.Reflection;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents the collection view bound to the tree view's ItemsSource: the root nodes are made from its items,
    /// and each node's child nodes from the collection that the item's child property (ChildPropertyName, or the
    /// <see cref="HierarchyPropertyDescriptor"/> for its type) holds. Child nodes are made when a node is shown,
    /// one level ahead, or all at once with <see cref="TreeNodePopulationMode.Instant"/>.
    /// </summary>
    internal class TreeBoundCollectionView : TreeCollectionView
    {
        #region Fields

        /// <summary>
        /// Whether the root nodes were made.
        /// </summary>
        private bool isInitialized;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeBoundCollectionView"/> class.
        /// </summary>
        /// <param name="treeView">The tree view whose ItemsSource is shown.</param>
        public TreeBoundCollectionView(ITreeCollectionView treeView)
            : base(treeView)
        {
            this.Nodes = new TreeViewNodeCollection();
            this.RootNode = new TopLevelNode(this);
            this.Nodes.NodePropertyChanged += this.Nodes_PropertyChanged;
            this.Nodes.NodeCollectionChanged += this.Nodes_CollectionChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes the root nodes (and with Instant population every node), then expands as the AutoExpandMode says.
        /// </summary>
        protected internal override void EnsureInitialized()
        {
            if (this.isInitialized)
                return;
            this.isInitialized = true;
            this.PopulateTree();
            if (this.treeView.NodePopulationMode == TreeNodePopulationMode.Instant)
                this.PopulateAll(this.Nodes);
            if (this.treeView.AutoExpandMode == AutoExpandMode.RootNodesExpanded)
                this.ExpandNodes(0);
            else if (this.treeView.AutoExpandMode == AutoExpandMode.AllNodesExpanded)
                this.ExpandNodes(-1);
        }

        /// <summary>
        /// Gives the child items of the requested node (the ItemsSource for the root) and makes their nodes once.
        /// </summary>
        internal override void RequestTreeItems(TreeViewRequestTreeItemsEventArgs e)
        {
            var parentNode = e.ParentNode;
            e.ChildItems = parentNode == null ? AsItems(this.treeView.ItemsSource) : this.GetChildItems(e.ParentItem);
            if (!e.CanAddChildNode)
                return;
            if (parentNode == null)
            {
                if (this.Nodes.Count == 0)
                    this.CreateTreeNodes(e.ChildItems, this.Nodes, false);
            }
            else if (!parentNode.IsChildNodesPopulated)
            {
                parentNode.IsChildNodesPopulated = true;
                this.CreateTreeNodes(e.ChildItems, parentNode.ChildNodes, false, parentNode);
            }
        }

        private void PopulateAll(TreeViewNodeCollection nodes)
        {
            foreach (var node in nodes)
            {
                this.RequestTreeItems(node);
                this.PopulateAll(node.ChildNodes);
            }
        }

        private string GetChildPropertyName(object item)
        {
            var descriptors = this.treeView.HierarchyPropertyDescriptors;
            if (item != null && descriptors != null)
            {
                foreach (var descriptor in descriptors)
                {
                    if (descriptor.TargetType != null && descriptor.TargetType.IsInstanceOfType(item))
                        return descriptor.ChildPropertyName;
                }
            }
            return this.treeView.ChildPropertyName;
        }

        private IEnumerable GetChildItems(object item)
        {
            string name = this.GetChildPropertyName(item);
            if (item == null || string.IsNullOrEmpty(name))
                return null;
            var property = item.GetType().GetRuntimeProperty(name);
            return property == null ? null : AsItems(property.GetValue(item));
        }

        private static IEnumerable AsItems(object value)
        {
            return value is string ? null : value as IEnumerable;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && this.Nodes != null)
            {
                this.Nodes.NodePropertyChanged -= this.Nodes_PropertyChanged;
                this.Nodes.NodeCollectionChanged -= this.Nodes_CollectionChanged;
            }
            base.Dispose(isDisposing);
        }

        #endregion
    }
}
