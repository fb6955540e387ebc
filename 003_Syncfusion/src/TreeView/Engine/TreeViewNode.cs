using System.ComponentModel;
using System.Linq;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents a node of the tree view: one data item, its level and its child nodes.
    /// </summary>
    public class TreeViewNode : INotifyPropertyChanged
    {
        #region Fields

        private bool isExpanded;

        private bool? isChecked = false;

        /// <summary>
        /// Whether this node listens to its content's PropertyChanged.
        /// </summary>
        private bool isContentSubscribed;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewNode"/> class.
        /// </summary>
        /// <param name="content">The data item of the node.</param>
        /// <param name="level">The level, 0 for a root node.</param>
        /// <param name="isExpanded">Whether the node starts expanded.</param>
        /// <param name="parentNode">The parent node, null for a root node.</param>
        internal TreeViewNode(object content, int level, bool isExpanded, TreeViewNode parentNode)
        {
            this.Content = content;
            this.Level = level;
            this.isExpanded = isExpanded;
            this.ParentNode = parentNode;
            this.ChildNodes = new TreeViewNodeCollection(this);
        }

        #endregion

        /// <summary>
        /// Occurs when a property of the node changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        /// <summary>
        /// Gets the data item of the node.
        /// </summary>
        public object Content { get; internal set; }

        /// <summary>
        /// Gets the level of the node, 0 for a root node.
        /// </summary>
        public int Level { get; internal set; }

        /// <summary>
        /// Gets the parent node, null for a root node.
        /// </summary>
        public TreeViewNode ParentNode { get; internal set; }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public TreeViewNodeCollection ChildNodes { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the node has child nodes.
        /// </summary>
        public bool HasChildNodes { get { return this.ChildNodes.Any(); } }

        /// <summary>
        /// Gets a value indicating whether the child nodes are shown.
        /// </summary>
        public bool IsExpanded
        {
            get { return this.isExpanded; }
            internal set
            {
                if (this.isExpanded == value)
                    return;
                this.isExpanded = value;
                this.OnPropertyChanged(PropertyChangeNotificationSource.Node, new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        /// <summary>
        /// Gets the check state of the node; null is indeterminate.
        /// </summary>
        public bool? IsChecked
        {
            get { return this.isChecked; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a new child node takes this node's check state.
        /// </summary>
        internal bool ShouldUpdateChildNodes { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the child nodes were made from the child items.
        /// </summary>
        internal bool IsChildNodesPopulated { get; set; }

        /// <summary>
        /// Gets or sets the collection that holds this node.
        /// </summary>
        internal TreeViewNodeCollection OwnerCollection { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the check state.
        /// </summary>
        /// <param name="value">The check state.</param>
        /// <param name="raisePropertyChanged">Whether the change is notified.</param>
        internal void SetIsChecked(bool? value, bool raisePropertyChanged)
        {
            if (this.isChecked == value)
                return;
            this.isChecked = value;
            if (raisePropertyChanged)
                this.OnPropertyChanged(PropertyChangeNotificationSource.Node, new PropertyChangedEventArgs("IsChecked"));
        }

        /// <summary>
        /// Listens to the content's property changes.
        /// </summary>
        /// <returns>false when the content does not notify its changes.</returns>
        internal bool SubscribeContentPropertyChange()
        {
            var notifier = this.Content as INotifyPropertyChanged;
            if (notifier == null)
                return false;
            if (!this.isContentSubscribed)
            {
                notifier.PropertyChanged += this.Content_PropertyChanged;
                this.isContentSubscribed = true;
            }
            return true;
        }

        /// <summary>
        /// Stops listening to the content's property changes.
        /// </summary>
        internal void UnSubscribeContentPropertyChange()
        {
            var notifier = this.Content as INotifyPropertyChanged;
            if (notifier != null && this.isContentSubscribed)
                notifier.PropertyChanged -= this.Content_PropertyChanged;
            this.isContentSubscribed = false;
        }

        /// <summary>
        /// Gets the number of rows the node takes: itself, and its descendants' rows while expanded.
        /// </summary>
        internal int GetYAmountCache()
        {
            int amount = 1;
            if (this.isExpanded)
            {
                foreach (var child in this.ChildNodes)
                    amount += child.GetYAmountCache();
            }
            return amount;
        }

        private void Content_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OwnerCollection?.RaiseNodePropertyChanged(this, PropertyChangeNotificationSource.Content, e);
        }

        private void OnPropertyChanged(PropertyChangeNotificationSource source, PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
            this.OwnerCollection?.RaiseNodePropertyChanged(this, source, e);
        }

        #endregion
    }
}
