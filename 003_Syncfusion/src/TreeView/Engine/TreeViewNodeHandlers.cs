using System.Collections.Specialized;
using System.ComponentModel;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents the method that handles the TreeView PropertyChanged event.
    /// </summary>
    /// <param name="treeViewNode">The node on which property change has occurred.</param>
    /// <param name="notificationSource">The source of property notification.</param>
    /// <param name="e">The event data.</param>
    internal delegate void TreeViewNodePropertyChangedEventHandler(TreeViewNode treeViewNode, PropertyChangeNotificationSource notificationSource, PropertyChangedEventArgs e);

    /// <summary>
    /// Represents the method that handles the TreeViewNode ChildNodesCollectionChanged event.
    /// </summary>
    /// <param name="treeViewNode">The node on which the child node collection has changed.</param>
    /// <param name="count">The count representing the positional index of the listener.</param>
    /// <param name="e">The event data.</param>
    internal delegate void TreeViewNodeChildNodesCollectionChangedEventHandler(TreeViewNode treeViewNode, int count, NotifyCollectionChangedEventArgs e);
}
