using System;
using Xamarin.Forms.Internals;


namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Specifies the CheckBox Mode for the tree view.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum CheckBoxMode
    {
        /// <summary>
        /// Checkbox will not be shown for any tree view items.
        /// </summary>
        None = 0,
        /// <summary>
        /// Checkbox will be shown for the tree view items individually. If a node is checked, 
        /// then all its child items will not be checked. 
        /// If all the child items of a node is checked, then the node will not be checked.
        /// </summary>
        Individual = 1,
        /// <summary>
        /// Checkbox will be shown for the tree view items recursively. When a node is checked,
        /// then all the child items will be checked recursively.
        /// 
        /// When the node is unchecked which is already checked, the all the child items will be unchecked recursively.
        /// 
        /// When a child node is checked/unchecked, then the parent node will be checked/unchecked.
        /// </summary>
        Recursive = 2
    };

    /// <summary>
    /// Contains values that specify the mode for populating the tree nodes.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum TreeNodePopulationMode
    {
        /// <summary>
        /// Specifies the nodes are to be populated at instance.
        /// </summary>
        Instant,

        /// <summary>
        /// Specifies the nodes are to be populated on demand.
        /// </summary>
        OnDemand
    }

    /// <summary>
    /// Contains values that specify the auto expand behavior of the TreeView.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum AutoExpandMode
    {
        /// <summary>
        /// Specifies the TreeView to expand none of the nodes.
        /// </summary>
        None,

        /// <summary>
        /// Specifies the TreeView to expand root nodes.
        /// </summary>
        RootNodesExpanded,

        /// <summary>
        /// Specifies the TreeView to expand all nodes.
        /// </summary>
        AllNodesExpanded
    }

    /// <summary>
    /// Contains values that specify the modes for subscribing notifications for the TreeViewNode.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Flags]
    public enum NotificationSubscriptionMode
    {
        /// <summary>
        /// Specifies the TreeView not to handle notifications for the TreeViewNode.
        /// </summary>
        None = 1,

        /// <summary>
        /// Specifies the TreeView to handle collection change notifications for the TreeViewNode.
        /// </summary>
        CollectionChange = 2,

        /// <summary>
        /// Specifies the TreeView to handle property change notifications for the TreeViewNode.
        /// </summary>
        PropertyChange = 4
    }
}
