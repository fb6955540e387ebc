using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represent the base class for TreeCollectionView
    /// </summary>
    internal class TreeCollectionView : IDisposable
    {
        #region Field

        /// <summary>
        /// Checks whether to suspend checked item change process.
        /// </summary>
        internal bool SuspendCheckedItemsChangeProcess;

        /// <summary>
        /// Checks whether to suspend node property change process.
        /// </summary>
        internal bool SuspendPropertyChangeProcess;

        /// <summary>
        /// Represents the child nodes
        /// </summary>
        internal TreeViewNodeCollection NodeCollection;

        /// <summary>
        /// Represent the SfTreeView 
        /// </summary>
        protected ITreeCollectionView treeView;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeCollectionView"/> class.
        /// </summary>
        public TreeCollectionView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeCollectionView"/> class.
        /// </summary>
        /// <param name="treeView">The tree view.</param>
        public TreeCollectionView(ITreeCollectionView treeView)
        {
            this.treeView = treeView;
        }

        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>
        /// The nodes.
        /// </value>
        public TreeViewNodeCollection Nodes { get { return GetNodes(); } internal set { NodeCollection = value; } }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the root node.
        /// </summary>
        /// <value>
        /// The root node.
        /// </value>
        internal TopLevelNode RootNode { get; set; }
        #endregion

        #endregion

        #region Public methods
        /// <summary>
        /// Detaches the tree view.
        /// </summary>
        public virtual void DetachTreeView()
        {
            this.treeView = null;
        }

        /// <summary>
        /// Attachs the tree view.
        /// </summary>
        /// <param name="treeView">The tree view.</param>
        public virtual void AttachTreeView(ITreeCollectionView treeView)
        {
            this.treeView = treeView;
        }

        /// <summary>
        /// Disposes the collection view resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region internal methods

        /// <summary>
        /// Sets the checked items.
        /// </summary>
        /// <param name="checkedItems">The checked items.</param>
        /// <param name="checkAllNodes"></param>
        internal virtual void SetCheckedItems(ObservableCollection<object> checkedItems, bool checkAllNodes = false)
        {
        }

        /// <summary>
        /// Updates the nodes IsChecked based on parent node.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="childNodes">The child nodes.</param>
        /// <param name="isChecked">The is checked.</param>
        internal virtual void UpdateIsCheckedBasedOnCheckedItems(TreeViewNode parentNode, TreeViewNodeCollection childNodes, bool isChecked)
        {
        }
        #endregion
        #region internal methods

        #region Node isChecked property

        /// <summary>
        /// Nodeses the property changed.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="notificationSource">The notification source.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        internal virtual void Nodes_PropertyChanged(TreeViewNode node, PropertyChangeNotificationSource notificationSource, PropertyChangedEventArgs e)
        {
            // While this flag is set, IsChecked changes made by the cascade below return here at
            // once. Without it, each child or parent update would start another cascade.
            if (this.SuspendPropertyChangeProcess)
                return;

            // Only IsChecked is handled here. Every other property change is forwarded to the tree
            // view unchanged.
            if (e.PropertyName == "IsChecked")
            {
                if (this.treeView.CheckBoxMode != CheckBoxMode.None)
                    UpdateCheckedItems(node);

                // In Recursive mode the new state flows down to every descendant first, then up
                // through the ancestors.
                if (this.treeView.CheckBoxMode == CheckBoxMode.Recursive)
                {
                    if (node.HasChildNodes)
                        UpdateChildNodes(node, node.IsChecked, true);
                    if (node.ParentNode != null)
                        UpdateParentNodesBasedonChildIsCheckedChanged(node, node.IsChecked, true);
                }

                // Raised only for the node the change started on. The cascade above sets other
                // nodes with processing suspended.
                treeView.RaiseNodeCheckedEvent(node);
            }
            else
            {
                treeView.Node_PropertyChanged(node, notificationSource, e);
            }
        }

        /// <summary>
        /// Updates the checked items.
        /// </summary>
        /// <param name="node">The node.</param>
        internal virtual void UpdateCheckedItems(TreeViewNode node)
        {

        }

        /// <summary>
        /// Updates the child nodes.
        /// </summary>
        /// <param name="treeViewNode">The tree view node.</param>
        /// <param name="isChecked">The is checked.</param>
        /// <param name="canUpdateCheckedItems">if set to <c>true</c> [can update checked items].</param>
        internal void UpdateChildNodes(TreeViewNode treeViewNode, bool? isChecked, bool canUpdateCheckedItems = true)
        {
            // Depth first: a child's descendants are set before the child itself. Every descendant
            // gets the same value, null included.
            for (int i = 0; i < treeViewNode.ChildNodes.Count; i++)
            {
                var node = treeViewNode.ChildNodes[i];

                if (node.HasChildNodes)
                    this.UpdateChildNodes(node, isChecked, canUpdateCheckedItems);
                // Suspended around SetIsChecked so that Nodes_PropertyChanged treats this as a
                // cascade step and not as a new user change.
                SuspendPropertyChangeProcess = true;
                node.SetIsChecked(isChecked, true);
                SuspendPropertyChangeProcess = false;
                if (canUpdateCheckedItems)
                    this.UpdateCheckedItems(node);
            }
        }

        /// <summary>
        /// Updates the is checked property when is checked property changed in child nodes
        /// </summary>
        /// <param name="childNode">The child node.</param>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        /// <param name="canUpdateCheckedItems">if set to <c>true</c> [can update checked items].</param>
        internal void UpdateParentNodesBasedonChildIsCheckedChanged(TreeViewNode childNode, bool? isChecked, bool canUpdateCheckedItems = true)
        {
            // A root node has no parent, so the upward walk ends here.
            if (childNode.ParentNode == null)
                return;
            TreeViewNode parentNode = childNode.ParentNode;
            if (parentNode != null && parentNode.HasChildNodes)
            {
                // A parent becomes true only when all children are true, false only when all are
                // false, and null otherwise. Example: children true, true, false make the parent
                // null.
                bool? value = parentNode.IsChecked;
                if (isChecked == true)
                {
                    if (parentNode.ChildNodes.Any(nod => nod.IsChecked == false || !nod.IsChecked.HasValue))
                        value = null;
                    else
                        value = true;
                }
                else if (isChecked == false)
                {
                    if (parentNode.ChildNodes.Any(nod => nod.IsChecked == true || !nod.IsChecked.HasValue))
                        value = null;
                    else
                        value = false;
                }
                else
                {
                    // A null child always leaves the parent indeterminate, whatever its siblings
                    // hold.
                    value = null;
                }
                // The walk goes further up only while a parent's value actually changes. The first
                // unchanged ancestor stops it.
                if (parentNode.IsChecked != value)
                {
                    SuspendPropertyChangeProcess = true;
                    parentNode.SetIsChecked(value, true);
                    SuspendPropertyChangeProcess = false;
                    if (canUpdateCheckedItems)
                        UpdateCheckedItems(parentNode);
                    UpdateParentNodesBasedonChildIsCheckedChanged(parentNode, parentNode.IsChecked, canUpdateCheckedItems);
                }
            }
        }

        /// <summary>
        /// Updates the is checked property when add - remove - replace node in nodecollection or checkeditems process and based on child nodes
        /// </summary>
        /// <param name="treeViewNode">The tree view node.</param>
        internal void UpdateIsCheckedBasedOnChildNodes(TreeViewNode treeViewNode)
        {
            if (treeViewNode == null)
                return;
            bool? isChecked = treeViewNode.IsChecked;
            // As in the upward walk, a null child makes the parent null. Example: true and false
            // give null, false and false give false, and anything else, including no children,
            // gives true.
            bool hasfalsechild = treeViewNode.ChildNodes.Any(nod => nod.IsChecked == false);
            bool hastruechild = treeViewNode.ChildNodes.Any(nod => nod.IsChecked == true);

            if (hasfalsechild && hastruechild || treeViewNode.ChildNodes.Any(nod => !nod.IsChecked.HasValue))
                isChecked = null;
            else if (hasfalsechild)
                isChecked = false;
            else
                isChecked = true;

            if (treeViewNode.IsChecked != isChecked)
            {
                SuspendPropertyChangeProcess = true;
                treeViewNode.SetIsChecked(isChecked, true);
                SuspendPropertyChangeProcess = false;
                UpdateCheckedItems(treeViewNode);
            }
        }

        /// <summary>
        /// Processes the is checked on root nodes collection changed.(NodeCollection oly)
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="newNode">The new node.</param>
        /// <param name="oldNode">The old node.</param>
        internal virtual void ProcessIsCheckedOnNodeCollectionChanged(NotifyCollectionChangedAction action, TreeViewNode newNode, TreeViewNode oldNode)
        {
            // In None mode no check state is kept, so collection changes never touch IsChecked.
            if (this.treeView.CheckBoxMode == CheckBoxMode.None)
                return;
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Adding or removing a child can change the parent's combined state, so the
                    // parent is recomputed.
                    if (newNode.ParentNode != null && this.treeView.CheckBoxMode == CheckBoxMode.Recursive)
                        UpdateIsCheckedBasedOnChildNodes(newNode.ParentNode);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (oldNode.ParentNode != null && this.treeView.CheckBoxMode == CheckBoxMode.Recursive)
                        UpdateIsCheckedBasedOnChildNodes(oldNode.ParentNode);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // On Replace the parent only needs recomputing when the incoming node's state
                    // differs from the outgoing one.
                    if (oldNode.IsChecked != newNode.IsChecked && newNode.ParentNode != null && this.treeView.CheckBoxMode == CheckBoxMode.Recursive)
                        UpdateIsCheckedBasedOnChildNodes(newNode.ParentNode);
                    break;
            }
        }
        #endregion

        #region Child Node Collection changed
        /// <summary>
        /// Childs the items source changed.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="oldChildNodesCount">The old child nodes count.</param>
        /// <param name="newChildNodescount">The new childnodescount.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        internal void ChildItemsSourceChanged(TreeViewNode node, int oldChildNodesCount, int newChildNodescount, PropertyChangedEventArgs e)
        {
            treeView.ChildItemsSourceChanged(node, oldChildNodesCount, newChildNodescount, e);
        }

        #region CollectionChanged
        /// <summary>
        /// Nodeses the collection changed.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="count">The count.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        internal virtual void Nodes_CollectionChanged(TreeViewNode parentNode, int count, NotifyCollectionChangedEventArgs e)
        {
            // Add
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is handled, so each event is expected to carry a single
                // node.
                var newNode = e.NewItems[0] as TreeViewNode;

                // The PropertyChange bit of the flags value decides whether the node's content is
                // watched.
                if ((this.treeView.NotificationSubscriptionMode & NotificationSubscriptionMode.PropertyChange) == NotificationSubscriptionMode.PropertyChange)
                {
                    newNode.SubscribeContentPropertyChange();
                }

                ProcessIsCheckedOnNodeCollectionChanged(e.Action, newNode, null);
                // A node under a collapsed ancestor has no row in the visible list, so no index is
                // computed and the view is not told.
                if (IsNodeVisible(newNode))
                {
                    this.RootNode.ResetCache = true;
                    this.RootNode.SetDirty(); /* Dirty this collection */
                    RequestTreeItems(newNode);
                    // Row index = parent row + position among siblings + 1 for the parent row
                    // itself. Example: parent at row 4, inserted at child index 2, gives row 7.
                    int itemIndex = this.RootNode.IndexOf(parentNode) + e.NewStartingIndex + 1;
                    treeView.Node_CollectionChanged(parentNode, count,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newNode, itemIndex));
                }
            }
            // Move
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                var newNode = e.NewItems[0] as TreeViewNode;
                if (IsNodeVisible(newNode))
                {
                    this.RootNode.ResetCache = true;
                    var parentNodeIndex = this.RootNode.IndexOf(parentNode);
                    int oldIndex = parentNodeIndex + e.OldStartingIndex + 1;
                    int newIndex = parentNodeIndex + e.NewStartingIndex + 1;
                    treeView.Node_CollectionChanged(parentNode, count,
                        new NotifyCollectionChangedEventArgs(e.Action, newNode, newIndex, oldIndex));
                }
            }
            // Remove
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var oldNode = e.OldItems[0] as TreeViewNode;
                if ((this.treeView.NotificationSubscriptionMode & NotificationSubscriptionMode.PropertyChange) == NotificationSubscriptionMode.PropertyChange)
                {
                    oldNode.UnSubscribeContentPropertyChange();
                }
                ProcessIsCheckedOnNodeCollectionChanged(e.Action, null, oldNode);
                if (IsNodeVisible(oldNode))
                {
                    this.RootNode.ResetCache = true;
                    this.RootNode.SetDirty(); /* Dirty this collection */
                    // Root-level nodes have no parent row, so their starting index is used as the
                    // row directly.
                    int parentNodeItemIndex = 0;
                    if (parentNode != null)
                    {
                        parentNodeItemIndex = this.RootNode.IndexOf(parentNode);
                        parentNodeItemIndex = parentNodeItemIndex + e.OldStartingIndex + 1;
                    }
                    else
                    {
                        parentNodeItemIndex = e.OldStartingIndex;
                    }

                    treeView.Node_CollectionChanged(parentNode, count, new NotifyCollectionChangedEventArgs(e.Action, oldNode, parentNodeItemIndex));
                }
            }
            // Replace
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                var oldNode = e.OldItems[0] as TreeViewNode;
                var newNode = e.NewItems[0] as TreeViewNode;
                ProcessIsCheckedOnNodeCollectionChanged(e.Action, newNode, oldNode);
                if ((this.treeView.NotificationSubscriptionMode & NotificationSubscriptionMode.PropertyChange) == NotificationSubscriptionMode.PropertyChange)
                {
                    oldNode.UnSubscribeContentPropertyChange();
                    newNode.SubscribeContentPropertyChange();
                }
                // Visibility is taken from the outgoing node, since the replacement takes the same
                // position.
                if (IsNodeVisible(oldNode))
                {
                    this.RootNode.ResetCache = true;
                    this.RootNode.SetDirty(); /* Dirty this collection */
                    RequestTreeItems(newNode);
                    treeView.Node_CollectionChanged(parentNode, count, e);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset at root level is always forwarded. A nested reset is forwarded only when
                // its parent is visible.
                if ((parentNode != null && IsNodeVisible(parentNode)) || parentNode == null)
                {
                    this.RootNode.ResetCache = true;
                    this.RootNode.SetDirty(); /* Dirty this collection */
                    treeView.Node_CollectionChanged(parentNode, count, e);
                }
            }
        }

        /// <summary>
        /// Determines whether [is node visible] [the specified node].
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if [is node visible] [the specified node]; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsNodeVisible(TreeViewNode node)
        {
            // Walks up to the root. A node is visible only when every ancestor is expanded, so a
            // root node is always visible.
            for (; node.ParentNode != null; node = node.ParentNode)
            {
                if (!node.ParentNode.IsExpanded)
                    return false;
            }

            return true;
        }
        #endregion
        #endregion

        #region Expand/Collapse

        /// <summary>
        /// Expands the nodes.
        /// </summary>
        /// <param name="level">The level.</param>
        internal void ExpandNodes(int level)
        {
            ExpandNodes(this.Nodes, level);
        }

        /// <summary>
        /// Expands the nodes.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="level">The level.</param>
        internal void ExpandNodes(TreeViewNodeCollection nodes, int level)
        {
            if (nodes == null)
                return;

            foreach (var node in nodes)
            {
                // A level of -1 means no limit. Otherwise the loop stops at the first node deeper
                // than the level, which relies on all nodes of one collection sharing a level.
                if (level != -1 && node.Level > level)
                    break;

                this.ExpandNode(node, level);
            }
        }

        /// <summary>
        /// Expands the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        internal int ExpandNode(TreeViewNode node, int level)
        {
            // Load on demand runs first, so children fetched by the command exist for the Any()
            // check below.
            if (!node.IsExpanded && treeView.LoadOnDemandCommand != null && treeView.LoadOnDemandCommand.CanExecute(node))
            {
                treeView.LoadOnDemandCommand.Execute(node);
            }

            RequestTreeItems(node);
            if (level == -1 || node.Level <= level)
            {
                // A node without children stays unexpanded even when it is within the level.
                node.IsExpanded = node.ChildNodes.Any();

                // At the target level the children are populated but not expanded, so the next
                // level is ready without being shown.
                if (node.Level == level)
                    RequestTreeItems(node.ChildNodes);
                else
                    this.ExpandNodes(node.ChildNodes, level);
            }

            return node.GetYAmountCache() - 1;
        }

        /// <summary>
        /// Collapses the nodes.
        /// </summary>
        /// <param name="level">The level.</param>
        internal void CollapseNodes(int level)
        {
            CollapseNodes(this.Nodes, level);
        }

        /// <summary>
        /// Collapses the nodes.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="level">The level.</param>
        internal void CollapseNodes(TreeViewNodeCollection nodes, int level)
        {
            if (nodes == null)
                return;

            foreach (var node in nodes)
            {
                if (level != -1 && node.Level > level)
                    break;

                this.CollapseNode(node, level);
            }
        }

        /// <summary>
        /// Collapses the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        internal int CollapseNode(TreeViewNode node, int level)
        {
            // The count is taken before IsExpanded changes, so it covers the rows that were shown
            // below the node.
            var count = node.GetYAmountCache() - 1;

            // With -1 every node collapses. Otherwise only nodes exactly at the level collapse,
            // while the descent still passes through shallower ones.
            if (level == -1 || node.Level == level)
                node.IsExpanded = false;

            this.CollapseNodes(node.ChildNodes, level);
            // GetYAmountCache is expected to be at least 1. A negative count means the cache is
            // out of step, so an exception is thrown.
            if (count < 0)
                throw new InvalidOperationException("nodesCount should be zero or less than zero");
            return count;
        }
        #endregion

        #region Tree Item Collection
        /// <summary>
        /// Requests the nested tree nodes collection.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        internal void RequestTreeItems(TreeViewNodeCollection nodes)
        {
            foreach (var node in nodes)
            {
                RequestTreeItems(node);
            }
        }

        internal void RequestTreeItems(TreeViewNode treeNode)
        {
            // The node's content is passed as the parent item, and the handler may add child
            // nodes.
            var args = new TreeViewRequestTreeItemsEventArgs(treeNode, treeNode.Content, true);
            this.RequestTreeItems(args);
        }

        /// <summary>
        /// Populates the tree.
        /// </summary>
        internal void PopulateTree()
        {
            // A null parent item asks for the root-level items.
            var rootLevelItems = new TreeViewRequestTreeItemsEventArgs(null);
            rootLevelItems.CanAddChildNode = true;
            this.RequestTreeItems(rootLevelItems);
        }

        /// <summary>
        /// Request the child nodes
        /// </summary>
        /// <param name="e">Represent the event argument</param>
        internal virtual void RequestTreeItems(TreeViewRequestTreeItemsEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Gets the nodes by checking childitemssource value.
        /// </summary>
        /// <returns></returns>
        protected internal virtual TreeViewNodeCollection GetNodes()
        {
            return NodeCollection;
        }

        /// <summary>
        /// Ensures the initialized mode.
        /// </summary>

        protected internal virtual void EnsureInitialized()
        {

        }

        /// <summary>
        /// Creates the root tree nodes.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="nodes">The nodes.</param>
        /// <param name="isExpanded">if set to <c>true</c> [is expanded].</param>
        /// <param name="parentNode">The parent node.</param>
        protected internal virtual void CreateTreeNodes(IEnumerable items, TreeViewNodeCollection nodes, bool isExpanded, TreeViewNode parentNode = null)
        {
            // Null items clear ChildItems and add no nodes. Nodes already in the collection are
            // left as they are.
            if (items == null)
            {
                nodes.ChildItems = null;
                return;
            }
            // Once one node's subscription returns false, later nodes in this batch are not
            // subscribed.
            bool canSubscribe = (this.treeView.NotificationSubscriptionMode & NotificationSubscriptionMode.PropertyChange) == NotificationSubscriptionMode.PropertyChange;
            // Root nodes sit at level 0, and children sit one level below their parent.
            int level = parentNode == null ? 0 : parentNode.Level + 1;
            foreach (var item in items)
            {
                var node = CreateTreeNode(item, level, isExpanded: isExpanded, parentNode: parentNode);
                nodes.Add(node);
                if (canSubscribe)
                {
                    canSubscribe = node.SubscribeContentPropertyChange();
                }
            }

            // Items are kept only when collection changes are tracked, so they can be watched for
            // later changes.
            if ((this.treeView.NotificationSubscriptionMode & NotificationSubscriptionMode.CollectionChange) == NotificationSubscriptionMode.CollectionChange)
            {
                nodes.ChildItems = items;
            }
            else
            {
                nodes.ChildItems = null;
            }

        }

        /// <summary>
        /// Creates the tree node.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="level">The level.</param>
        /// <param name="isExpanded">if set to <c>true</c> [is expanded].</param>
        /// <param name="parentNode">The parent node.</param>
        /// <returns></returns>
        protected internal virtual TreeViewNode CreateTreeNode(object item, int level, bool isExpanded, TreeViewNode parentNode)
        {
            TreeViewNode node = new TreeViewNode(item, level, isExpanded, parentNode);
            // In Recursive mode a new child takes its parent's state when the parent asks for
            // child updates. It is set while suspended so no cascade starts.
            if (this.treeView.CheckBoxMode == CheckBoxMode.Recursive && parentNode != null && parentNode.ShouldUpdateChildNodes)
            {
                SuspendPropertyChangeProcess = true;
                node.SetIsChecked(parentNode.IsChecked, true);
                SuspendPropertyChangeProcess = false;
                UpdateCheckedItems(node);
            }

            return node;
        }
        /// <summary>
        /// Disposes the collection view resources
        /// </summary>
        /// <param name="isDisposing">specify resource are allowed to dispose or not</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // A second call finds both references already null and only detaches again.
            if (NodeCollection != null)
            {
                NodeCollection.Dispose();
                NodeCollection = null;
            }
            if (RootNode != null)
                RootNode = null;
            DetachTreeView();
        }
        #endregion
    }
}
