/*
 * Wraps a caller-supplied node collection and routes its node property and collection change
 * events into the base view's handlers, which handle check-state propagation and forward changes
 * to the tree view. Handlers are attached in the constructor and detached on dispose.
 */
namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represent tree view cache manager
    /// </summary>
    internal class TreeUnboundCollectionView : TreeCollectionView
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeUnboundCollectionView" /> class.
        /// </summary>
        /// <param name="treeViewNodes">The tree view nodes.</param>
        /// <param name="treeView">The tree view.</param>
        public TreeUnboundCollectionView(TreeViewNodeCollection treeViewNodes, ITreeCollectionView treeView)
            : base(treeView)
        {
            // The setter stores the collection in NodeCollection, which the base Nodes getter
            // returns.
            this.Nodes = treeViewNodes;

            if (treeViewNodes != null)
            {
                treeViewNodes.NodePropertyChanged += this.Nodes_PropertyChanged;
                treeViewNodes.NodeCollectionChanged += Nodes_CollectionChanged;
            }
        }
        #endregion

        #region internal methods

        internal override void RequestTreeItems(TreeViewRequestTreeItemsEventArgs e)
        {
            base.RequestTreeItems(e);
        }

        #endregion
        #region Dispose
        protected override void Dispose(bool isDisposing)
        {

            // A false isDisposing releases nothing, neither handlers nor base resources.
            if (!isDisposing)
                return;

            if (this.Nodes != null)
            {
                // This must run before base.Dispose, which disposes and nulls NodeCollection;
                // after that Nodes is null and the handlers could not be detached.
                this.Nodes.NodePropertyChanged -= this.Nodes_PropertyChanged;
                this.Nodes.NodeCollectionChanged -= Nodes_CollectionChanged;
            }

            base.Dispose(isDisposing);
        }
        #endregion
    }
}
