using System.Linq;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Contains values that specify the refresh mode of TreeView.
    /// </summary>
    internal enum TreeViewRefreshMode
    {
        /// <summary>
        /// Specifies the tree view does not require any view update.
        /// </summary>
        None,

        /// <summary>
        /// Specifies the tree view should update its underlying view on the next layout update.
        /// </summary>
        DeferRefresh,

        /// <summary>
        /// Specifies the tree view should refresh module for updating its underlying view.
        /// </summary>
        NodeRefresh
    }

    /// <summary>
    /// Contains values that specify the property change notification source.
    /// </summary>
    internal enum PropertyChangeNotificationSource
    {
        /// <summary>
        /// Specifies the notification should be obtained from the TreeViewNode in the view model.
        /// </summary>
        Node,
        /// <summary>
        /// Specifies the notification should be obtained from the underlying content.
        /// </summary>
        Content
    }
}
