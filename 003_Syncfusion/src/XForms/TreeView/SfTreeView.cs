using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Represents a tree view of hierarchical data. Its content is a <see cref="StackLayout"/> holding one view per
    /// shown node, top to bottom: the <see cref="ItemTemplate"/>'s view (a <see cref="ViewCell"/>'s View) bound to
    /// the node's content, indented by the node's level. Tapping a node raises <see cref="ItemTapped"/>, then
    /// expands or collapses it.
    /// </summary>
    public class SfTreeView : ContentView, ITreeCollectionView
    {
        #region Bindable properties

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfTreeView), null, propertyChanged: OnTreePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="ChildPropertyName"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ChildPropertyNameProperty =
            BindableProperty.Create(nameof(ChildPropertyName), typeof(string), typeof(SfTreeView), null, propertyChanged: OnTreePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="AutoExpandMode"/> bindable property.
        /// </summary>
        public static readonly BindableProperty AutoExpandModeProperty =
            BindableProperty.Create(nameof(AutoExpandMode), typeof(AutoExpandMode), typeof(SfTreeView), AutoExpandMode.None, propertyChanged: OnTreePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfTreeView), null, propertyChanged: OnItemViewPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="NodeSizeMode"/> bindable property.
        /// </summary>
        public static readonly BindableProperty NodeSizeModeProperty =
            BindableProperty.Create(nameof(NodeSizeMode), typeof(NodeSizeMode), typeof(SfTreeView), NodeSizeMode.None, propertyChanged: OnItemViewPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="Indentation"/> bindable property.
        /// </summary>
        public static readonly BindableProperty IndentationProperty =
            BindableProperty.Create(nameof(Indentation), typeof(double), typeof(SfTreeView), 40d, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="ExpanderWidth"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ExpanderWidthProperty =
            BindableProperty.Create(nameof(ExpanderWidth), typeof(double), typeof(SfTreeView), 40d, propertyChanged: OnLayoutPropertyChanged);

        #endregion

        #region Fields

        /// <summary>
        /// The height of a node whose size no QueryNodeSize handler gives, with <see cref="NodeSizeMode.None"/>.
        /// </summary>
        private const double DefaultNodeHeight = 40d;

        private readonly StackLayout itemsPanel = new StackLayout { Spacing = 0 };

        private readonly Dictionary<TreeViewNode, TreeViewItemView> itemViews = new Dictionary<TreeViewNode, TreeViewItemView>();

        private TreeBoundCollectionView collectionView;

        /// <summary>
        /// Set while several node changes are made at once; the items are refreshed once after them.
        /// </summary>
        private bool suspendRefresh;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SfTreeView"/> class.
        /// </summary>
        public SfTreeView()
        {
            this.Content = this.itemsPanel;
        }

        #region Events

        /// <summary>
        /// Occurs when a node is tapped.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>
        /// Occurs when a node is realized, to give its height.
        /// </summary>
        public event EventHandler<QueryNodeSizeEventArgs> QueryNodeSize;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the root items; each item's child items are read through <see cref="ChildPropertyName"/>.
        /// </summary>
        public object ItemsSource
        {
            get { return this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the items' property holding their child items.
        /// </summary>
        public string ChildPropertyName
        {
            get { return (string)this.GetValue(ChildPropertyNameProperty); }
            set { this.SetValue(ChildPropertyNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets which nodes are expanded when the tree is made.
        /// </summary>
        public AutoExpandMode AutoExpandMode
        {
            get { return (AutoExpandMode)this.GetValue(AutoExpandModeProperty); }
            set { this.SetValue(AutoExpandModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of a node's view: a <see cref="ViewCell"/>, bound to the node's content.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets how a node's height is set when no QueryNodeSize handler gives it:
        /// <see cref="NodeSizeMode.Dynamic"/> leaves it to the content, None fixes it.
        /// </summary>
        public NodeSizeMode NodeSizeMode
        {
            get { return (NodeSizeMode)this.GetValue(NodeSizeModeProperty); }
            set { this.SetValue(NodeSizeModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the left indentation per level.
        /// </summary>
        public double Indentation
        {
            get { return (double)this.GetValue(IndentationProperty); }
            set { this.SetValue(IndentationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the expander room before each node's view.
        /// </summary>
        public double ExpanderWidth
        {
            get { return (double)this.GetValue(ExpanderWidthProperty); }
            set { this.SetValue(ExpanderWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets when child nodes are made: all at once, or when their parent is shown.
        /// </summary>
        public TreeNodePopulationMode NodePopulationMode { get; set; }

        /// <summary>
        /// Gets or sets which changes of the items the nodes follow.
        /// </summary>
        public NotificationSubscriptionMode NotificationSubscriptionMode { get; set; } =
            NotificationSubscriptionMode.CollectionChange | NotificationSubscriptionMode.PropertyChange;

        /// <summary>
        /// Gets or sets the child property per item type, before <see cref="ChildPropertyName"/>.
        /// </summary>
        public HierarchyPropertyDescriptors HierarchyPropertyDescriptors { get; set; }

        /// <summary>
        /// Gets or sets how the nodes' check states go together.
        /// </summary>
        public CheckBoxMode CheckBoxMode { get; set; }

        /// <summary>
        /// Gets or sets the command run before a node is expanded, to give its child nodes.
        /// </summary>
        public ICommand LoadOnDemandCommand { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Expands a node, making its child nodes from its content when not yet made.
        /// </summary>
        /// <param name="treeNode">The node to expand.</param>
        public void ExpandNode(TreeViewNode treeNode)
        {
            if (this.collectionView != null && treeNode != null)
                this.ChangeNodes(() => this.collectionView.ExpandNode(treeNode, treeNode.Level));
        }

        /// <summary>
        /// Collapses a node.
        /// </summary>
        /// <param name="treeNode">The node to collapse.</param>
        public void CollapseNode(TreeViewNode treeNode)
        {
            if (this.collectionView != null && treeNode != null)
                this.ChangeNodes(() => this.collectionView.CollapseNode(treeNode, treeNode.Level));
        }

        private static void OnTreePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfTreeView)bindable).ResetTree();
        }

        private static void OnItemViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var treeView = (SfTreeView)bindable;
            treeView.ClearItemViews();
            treeView.RefreshItems();
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfTreeView)bindable).RefreshItems();
        }

        /// <summary>
        /// Makes the nodes again from ItemsSource.
        /// </summary>
        private void ResetTree()
        {
            this.collectionView?.Dispose();
            this.collectionView = null;
            this.ClearItemViews();
            if (this.ItemsSource != null)
            {
                this.collectionView = new TreeBoundCollectionView(this);
                this.ChangeNodes(this.collectionView.EnsureInitialized);
            }
            this.RefreshItems();
        }

        private void ChangeNodes(Action change)
        {
            this.suspendRefresh = true;
            try
            {
                change();
            }
            finally
            {
                this.suspendRefresh = false;
            }
            this.RefreshItems();
        }

        /// <summary>
        /// Puts one view per shown node in the panel: views of nodes still shown are kept, others are disposed,
        /// new ones are realized.
        /// </summary>
        private void RefreshItems()
        {
            if (this.suspendRefresh)
                return;
            var rows = this.collectionView != null ? this.collectionView.RootNode.Rows : new TreeViewNode[0];
            var shown = new HashSet<TreeViewNode>(rows);
            foreach (var node in new List<TreeViewNode>(this.itemViews.Keys))
            {
                if (!shown.Contains(node))
                {
                    this.itemViews[node].Dispose();
                    this.itemViews.Remove(node);
                }
            }

            this.itemsPanel.Children.Clear();
            foreach (var node in rows)
            {
                if (!this.itemViews.TryGetValue(node, out var itemView))
                {
                    itemView = this.CreateItemView(node);
                    this.itemViews.Add(node, itemView);
                }
                itemView.Margin = new Thickness(node.Level * this.Indentation, 0, 0, 0);
                itemView.Padding = new Thickness(this.ExpanderWidth, 0, 0, 0);
                this.itemsPanel.Children.Add(itemView);
            }
        }

        private void ClearItemViews()
        {
            this.itemsPanel.Children.Clear();
            foreach (var itemView in this.itemViews.Values)
                itemView.Dispose();
            this.itemViews.Clear();
        }

        /// <summary>
        /// Realizes a node: the template's view bound to its content, tappable, sized through QueryNodeSize.
        /// </summary>
        private TreeViewItemView CreateItemView(TreeViewNode node)
        {
            var itemView = new TreeViewItemView(this, node, this.CreateTemplateView());
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => this.OnNodeTapped(node);
            itemView.GestureRecognizers.Add(tap);

            var args = new QueryNodeSizeEventArgs(itemView, DefaultNodeHeight);
            this.QueryNodeSize?.Invoke(this, args);
            if (args.Handled)
                itemView.HeightRequest = args.Height > 0 ? args.Height : -1;
            else if (this.NodeSizeMode == NodeSizeMode.None)
                itemView.HeightRequest = DefaultNodeHeight;
            return itemView;
        }

        private View CreateTemplateView()
        {
            return ((ViewCell)this.ItemTemplate.CreateContent()).View;
        }

        /// <summary>
        /// Raises ItemTapped, then expands or collapses the node.
        /// </summary>
        private void OnNodeTapped(TreeViewNode node)
        {
            var collectionViewAtTap = this.collectionView;
            this.ItemTapped?.Invoke(this, new ItemTappedEventArgs(node));
            if (collectionViewAtTap == null || collectionViewAtTap != this.collectionView)
                return;
            if (node.IsExpanded)
                this.CollapseNode(node);
            else
                this.ExpandNode(node);
        }

        void ITreeCollectionView.Node_CollectionChanged(TreeViewNode node, int count, NotifyCollectionChangedEventArgs e)
        {
            this.RefreshItems();
        }

        void ITreeCollectionView.Node_PropertyChanged(TreeViewNode node, PropertyChangeNotificationSource notificationSource, PropertyChangedEventArgs e)
        {
            if (notificationSource == PropertyChangeNotificationSource.Node && e.PropertyName == nameof(TreeViewNode.IsExpanded))
            {
                this.collectionView.RootNode.SetDirty();
                this.RefreshItems();
            }
        }

        void ITreeCollectionView.ChildItemsSourceChanged(TreeViewNode node, int oldChildNodesCount, int newChildNodescount, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Check states are not shown, so a checked node changes no view.
        /// </summary>
        void ITreeCollectionView.RaiseNodeCheckedEvent(TreeViewNode treeNode)
        {
        }

        #endregion
    }
}
