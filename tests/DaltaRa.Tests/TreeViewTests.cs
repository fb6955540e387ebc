using System.Collections.ObjectModel;
using System.Reflection;
using DaltaRa.Platform;
using DaltaRa.Views;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    /// <summary>The documents' tree view in Recursive check mode, which no screen of the app sets.</summary>
    public class TreeViewTests
    {
        static FileManagerDocument D(string titulo, params FileManagerDocument[] archivos) => new FileManagerDocument
        {
            Titulo = titulo, Archivos = new ObservableCollection<FileManagerDocument>(archivos)
        };

        // A node's check state has no public setter: a user's check goes through the internal one.
        static void Check(TreeViewNode node, bool? value) =>
            typeof(TreeViewNode).GetMethod("SetIsChecked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(node, new object[] { value, true });

        [Fact]
        public void A_node_added_beside_an_indeterminate_child_leaves_the_parent_indeterminate()
        {
            Phone.Init();
            var tree = new SfTreeView
            {
                ChildPropertyName = "Archivos", AutoExpandMode = AutoExpandMode.AllNodesExpanded, CheckBoxMode = CheckBoxMode.Recursive,
                ItemTemplate = new DataTemplate(() => new ViewCell { View = new Label() }),
                ItemsSource = new ObservableCollection<FileManagerDocument> { D("A", D("A1", D("A1x"), D("A1y")), D("A2")) }
            };
            object view = typeof(SfTreeView).GetField("collectionView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tree);
            var nodeA = ((TreeViewNodeCollection)view.GetType().GetProperty("Nodes").GetValue(view))[0];
            Check(nodeA.ChildNodes[0].ChildNodes[0], true);
            Check(nodeA.ChildNodes[1], true);
            Assert.Null(nodeA.ChildNodes[0].IsChecked);
            Assert.Null(nodeA.IsChecked);

            // A2 (checked) taken out and added again beside A1 (indeterminate).
            var nodeA2 = nodeA.ChildNodes[1];
            nodeA.ChildNodes.Remove(nodeA2);
            nodeA.ChildNodes.Add(nodeA2);
            Assert.Null(nodeA.IsChecked);
        }
    }
}
