using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Specifies the value for <see cref="SfTreeView.NodeSizeMode"/> property.
    /// </summary>
    public enum NodeSizeMode
    {
        /// <summary>
        /// Zero makes None the value of any NodeSizeMode field that was never assigned, since an
        /// enum defaults to 0.
        /// </summary>
        None = 0,
        /// <summary>
        /// These values are explicit, so reordering the members does not change what is stored.
        /// </summary>
        Dynamic = 1
    }
    /// <summary>
    /// Specifies the value for <see cref="SfTreeView.SelectionMode"/> property.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum SelectionMode
    {
        /// <summary>
        /// Specifies that only one item can be selected at a time.
        /// </summary>
        Single,

        /// <summary>
        /// Specifies that only one item can be selected at a time and it can be deselected.
        /// </summary>
        SingleDeselect,

        /// <summary>
        /// Specifies that multiple items can be selected at a time.
        /// </summary>
        Multiple,

        /// <summary>
        /// Specifies that multiple items can be selected at a time by performing the extended selection.
        /// </summary>
        Extended,

        /// <summary>
        /// Specifies that the selection is disabled and user cannot select any Items.
        /// </summary>
        None
    }


    /// <summary>
    /// Specifies the item type of the tree view.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum ItemType
    {
        /// <summary>
        /// It represents the TreeViewNode object.
        /// </summary>
        Node
    }

    /// <summary>
    /// Specifies the target to expand or collapse.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum ExpandActionTarget
    {
        /// <summary>
        /// Specifies the target as ExpanderView 
        /// </summary>
        Expander,

        /// <summary>
        /// Specifies the target as Node.
        /// </summary>
        Node
    }

    /// <summary>
	/// Specifies the gesture that expands or collapses a node.
	/// </summary>
    [Preserve(AllMembers = true)]
    public enum TouchGesture
    {
        /// <summary>
        /// Specifies the gesture as single tap.
        /// </summary>
        Tap,

        /// <summary>
        /// Specifies the gesture as double tap.
        /// </summary>
        DoubleTap,

        /// <summary>
        /// Specifies the gesture as a long press.
        /// </summary>
        Hold
    }

    /// <summary>
    /// Specifies the position to bring the item into view
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum ScrollToPosition
    {
        /// <summary>
        /// Specifies the position as start.
        /// </summary>
        Start,

        /// <summary>
        /// Specifies the position as MakeVisible.
        /// </summary>
        MakeVisible,

        /// <summary>
        /// Specifies the position as Center.
        /// </summary>
        Center,

        /// <summary>
        /// Specifies the position as End.
        /// </summary>
        End
    }

    /// <summary>
    /// Specifies the position of the ExpanderView in node area.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum ExpanderPosition
    {
        /// <summary>
        /// Specifies the position at start.
        /// </summary>
        Start,

        /// <summary>
        /// Specifies the position at End.
        /// </summary>
        End
    }

    /// <summary>
    /// Specifies the value for <see cref="SfTreeView.ItemTemplateContextType"/> property.
    /// </summary>
    [Preserve(AllMembers = true)]
    public enum ItemTemplateContextType
    {
        /// <summary>
        /// The content property of <see cref="ItemTemplate"/> will be applied to the data object of <see cref="TreeViewNode"/> in TreeView.
        /// </summary>
        Node,

        /// <summary>
        /// The individual or combination of child properties of <see cref="ItemTemplate"/> will be applied to the data object of <see cref="TreeViewNode.Content"/> property.
        /// </summary>
        Item
    }

    /// <summary>
	/// Contains values that specify the animation types in TreeView.
	/// </summary>
    enum AnimationType
    {
        /// <summary>
        /// None is 0 and so the default; FadeIn and Transform take 1 and 2 implicitly, so inserting
        /// a member before them shifts their values.
        /// </summary>
        None = 0,
        FadeIn,
        Transform
    }

    /// <summary>
    /// Contains values that specify the item hold gesture properties in TreeView.
    /// </summary>
    [Preserve(AllMembers = true)]
    [Flags]
    public enum HoldGestureSettings
    {
        /// <summary>
        /// Represents hold event which will be triggered only with hold gesture.
        /// </summary>
        Hold = 0,
        /// <summary>
        /// Represents hold with mouse event which will be triggered with hold gesture for Touch or right button press for Mouse.
        /// </summary>
        HoldWithMouse = 1
    }

    /// <summary>
    /// Contains values that specify the TreeView Dependency methods needs to be defined.
    /// </summary>
    [Preserve(AllMembers = true)]
    internal interface ITreeViewDependencyService
    {
        /// <summary>
        /// Each member receives the native tree view as a plain object, which keeps this shared
        /// contract free of platform types.
        /// </summary>
        void RefreshView(object nativetreeview, bool canResetNodeView);
        void ExpandAll(object nativetreeview);
        void CollapseAll(object nativetreeview);
        void ExpandNode(object nativetreeview, TreeViewNode item);
        void CollapseNode(object nativetreeview, TreeViewNode item);
        void CollapseNodes(object nativetreeview, int level);
        void ExpandNodes(object nativetreeview, int level);
        /// <summary>
        /// When both overloads fit, an argument typed TreeViewNode binds here and one typed only as
        /// object binds to the next overload, because overload choice uses the static type.
        /// </summary>
        void BringIntoView(object nativetreeview, TreeViewNode item, bool disableAnimation, bool canExpand,ScrollToPosition scrollToPosition=ScrollToPosition.Start);
        void BringIntoView(object nativetreeview, object dataObject, bool disableAnimation, bool canExpand, ScrollToPosition scrollToPosition = ScrollToPosition.Start);
        /// <summary>
        /// Calls through this interface compile against the optional defaults declared here, so an
        /// omitted dataObject is null and an omitted scrollToPosition is Start, whatever an
        /// implementation declares.
        /// </summary>
        void ResetTreeViewItems(object nativetreeview, object dataObject = null);
        ObservableCollection<TreeViewNode> GetCheckedNodes(object nativetreeview);
    }
}
