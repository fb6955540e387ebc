using System;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Represents the item view for the TreeView.
    /// </summary>
    public interface ITreeItemView : IDisposable
    {
        /// <summary>
        /// Calculates the height of the current tree item.
        /// </summary>
        double CalculateHeight();
    }
}
