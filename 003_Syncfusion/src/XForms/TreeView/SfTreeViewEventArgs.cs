using System;
using Syncfusion.TreeView.Engine;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Provides data for the <see cref="SfTreeView.ItemTapped"/> event.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs
    {
        internal ItemTappedEventArgs(TreeViewNode node)
        {
            this.Node = node;
        }

        /// <summary>
        /// Gets the tapped node.
        /// </summary>
        public TreeViewNode Node { get; private set; }
    }

    /// <summary>
    /// Provides data for the <see cref="SfTreeView.QueryNodeSize"/> event, raised for each realized node.
    /// </summary>
    public class QueryNodeSizeEventArgs : EventArgs
    {
        private readonly ITreeItemView itemView;

        internal QueryNodeSizeEventArgs(ITreeItemView itemView, double height)
        {
            this.itemView = itemView;
            this.Height = height;
        }

        /// <summary>
        /// Gets or sets the height of the node; it is applied when <see cref="Handled"/> is set.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Height"/> gives the node's height.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Measures the node's realized view.
        /// </summary>
        /// <returns>The height the view's content asks for.</returns>
        public double GetActualNodeHeight()
        {
            return this.itemView.CalculateHeight();
        }
    }
}
