using System;
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// The event args used to request the child items of a node.
    /// </summary>
    internal class TreeViewRequestTreeItemsEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Represents the TreeViewNode
        /// </summary>
        TreeViewNode parentNode;

        /// <summary>
        /// Whether the handler may create child nodes from the items it returns.
        /// </summary>
        bool canAddChildNode;

        /// <summary>
        /// Represents the parent node item
        /// </summary>
        private object parentItem;

        /// <summary>
        /// Child items in node.
        /// </summary>
        private IEnumerable childItems;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewRequestTreeItemsEventArgs" /> class
        ///  with parent item
        /// </summary>
        /// <param name="parentItem">
        /// Represents the parent node item.
        /// </param>
        public TreeViewRequestTreeItemsEventArgs(object parentItem)
        {
            // This constructor leaves ParentNode null and CanAddChildNode false. PopulateTree sets
            // the flag after construction.
            this.parentItem = parentItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewRequestTreeItemsEventArgs" /> class.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="addChildNode">if set to <c>true</c> [add child node].</param>
        public TreeViewRequestTreeItemsEventArgs(TreeViewNode parentNode, object parentItem, bool addChildNode)
        {
            this.parentItem = parentItem;
            this.parentNode = parentNode;
            this.canAddChildNode = addChildNode;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets an instance of TreeViewNode class which represent as parent treeviewnode.
        /// </summary>
        public TreeViewNode ParentNode
        {
            get
            {
                return this.parentNode;
            }
        }

        /// <summary>
        /// Gets an object of parent node.
        /// </summary>
        public object ParentItem
        {
            get
            {
                return this.parentItem;
            }
        }

        /// <summary>
        /// Gets or sets the child items in node.
        /// </summary>
        public IEnumerable ChildItems
        {
            get { return this.childItems; }
            // Filled in by whoever handles the request, and null until then.
            set { this.childItems = value; }
        }

        internal bool CanAddChildNode { get => canAddChildNode; set => canAddChildNode = value; }

        #endregion
    }
}
