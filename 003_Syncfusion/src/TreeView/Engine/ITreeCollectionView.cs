using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents the contract for realizing the TreeView's view model.
    /// </summary>
    internal interface ITreeCollectionView
    {
        /// <summary>
        /// Gets or sets the autoexpand behavior.
        /// </summary>
        AutoExpandMode AutoExpandMode { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="TreeViewNode.NodePopulationMode"/> of a node.
        /// </summary>
        TreeNodePopulationMode NodePopulationMode { get; set; }

        /// <summary>
        /// Gets or sets the mode of notification subscription for the treeview nodes.
        /// </summary>
        NotificationSubscriptionMode NotificationSubscriptionMode { get; set; }

        /// <summary>
        /// Gets or sets the hierarchy property descriptors.
        /// </summary>
        HierarchyPropertyDescriptors HierarchyPropertyDescriptors { get; set; }

        /// <summary>
        /// Gets or sets the ItemsSource.
        /// </summary>
        /// <value>The items source.</value>
        object ItemsSource { get; set; }

        /// <summary>
        /// Gets or sets the checkbox mode of treeview nodes.
        /// </summary>
        CheckBoxMode CheckBoxMode { get; set; }

        /// <summary>
        /// Gets or sets the LoadOnDemand command.
        /// </summary>
        ICommand LoadOnDemandCommand { get; set; }

        /// <summary>
        /// Gets or sets the name of the child items property of the managed object hierarchy.
        /// </summary>
        string ChildPropertyName { get; set; }

        #region Methods

        /// <summary>
        /// Ensures that the specified node is expanded.
        /// </summary>
        /// <param name="treeNode">The node that should be expanded.</param>
        void ExpandNode(TreeViewNode treeNode);

        /// <summary>
        /// Processes collection change notification for the specified node.
        /// </summary>
        /// <param name="node">The node whose collection has changed.</param>
        /// <param name="count">The identifier to identify the listener type.</param>
        /// <param name="e">The event data.</param>
        void Node_CollectionChanged(TreeViewNode node, int count, NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Processes property change notification for the specified node.
        /// </summary>
        /// <param name="node">The node on which notification was raised.</param>
        /// <param name="notificationSource">The source of property notification.</param>
        /// <param name="e">The event data.</param>
        void Node_PropertyChanged(TreeViewNode node, PropertyChangeNotificationSource notificationSource, PropertyChangedEventArgs e);

        /// <summary>
        /// Processes child items change notification for the specified node.
        /// </summary>
        /// <param name="node">The node on which notification was raised.</param>
        /// <param name="oldChildNodesCount">The count of old childnodes collection.</param>
        /// <param name="newChildNodescount">The count of new childnodes collection.</param>
        /// <param name="e">The event data.</param>
        void ChildItemsSourceChanged(TreeViewNode node, int oldChildNodesCount, int newChildNodescount, PropertyChangedEventArgs e);

        /// <summary>
        /// Raises the node checked event.
        /// </summary>
        /// <param name="treeNode">The node to be checked or unchecked.</param>
        void RaiseNodeCheckedEvent(TreeViewNode treeNode);

        #endregion
    }
}
