using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Represents the realized view of one shown node: the ItemTemplate's view, bound to the node's content.
    /// </summary>
    internal class TreeViewItemView : ContentView, ITreeItemView
    {
        private readonly SfTreeView treeView;

        internal TreeViewItemView(SfTreeView treeView, TreeViewNode node, View view)
        {
            this.treeView = treeView;
            this.BindingContext = node.Content;
            this.Content = view;
        }

        /// <summary>
        /// Measures the view, margins included, across the tree view's width (unbounded before the first layout).
        /// </summary>
        public double CalculateHeight()
        {
            double width = this.treeView.Width > 0 ? this.treeView.Width : double.PositiveInfinity;
            return this.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
        }

        /// <summary>
        /// Lets go of the gestures, the content and the binding context.
        /// </summary>
        public void Dispose()
        {
            this.GestureRecognizers.Clear();
            this.Content = null;
            this.BindingContext = null;
        }
    }
}
