using System.Collections.ObjectModel;
using System.Linq;
using DaltaRa.Platform;
using DaltaRa.Views;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    /// <summary>The documents' tree view through its public surface: the rows it realizes, as DocumentosPage sets it up.</summary>
    public class TreeViewTests
    {
        public TreeViewTests() => Phone.Init();

        static FileManagerDocument D(string titulo, params FileManagerDocument[] archivos) => new FileManagerDocument
        {
            Titulo = titulo, Archivos = archivos.Length == 0 ? null : new ObservableCollection<FileManagerDocument>(archivos)
        };

        // A (A1, A2 (A2x)), B
        static ObservableCollection<FileManagerDocument> Data() =>
            new ObservableCollection<FileManagerDocument> { D("A", D("A1"), D("A2", D("A2x"))), D("B") };

        static SfTreeView Tree(object items, AutoExpandMode mode = AutoExpandMode.None, string child = "Archivos") => new SfTreeView
        {
            ChildPropertyName = child,
            AutoExpandMode = mode,
            ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Titulo");
                return new ViewCell { View = label };
            }),
            ItemsSource = items
        };

        static string Rows(SfTreeView tree) =>
            string.Join(" ", ((StackLayout)tree.Content).Children.Select(v => ((Label)((ContentView)v).Content).Text));

        static TreeViewNode Tap(SfTreeView tree, string titulo)
        {
            TreeViewNode tapped = null;
            void Handler(object s, Syncfusion.XForms.TreeView.ItemTappedEventArgs e) => tapped = e.Node;
            tree.ItemTapped += Handler;
            var row = ((StackLayout)tree.Content).Children.First(v => ((Label)((ContentView)v).Content).Text == titulo);
            ((TapGestureRecognizer)row.GestureRecognizers.Single()).SendTapped(row);
            tree.ItemTapped -= Handler;
            return tapped;
        }

        [Fact]
        public void Nodes_are_built_from_ItemsSource_through_ChildPropertyName_and_expanded_as_AutoExpandMode_says()
        {
            Assert.Equal("A B", Rows(Tree(Data())));
            Assert.Equal("A A1 A2 B", Rows(Tree(Data(), AutoExpandMode.RootNodesExpanded)));
            Assert.Equal("A A1 A2 A2x B", Rows(Tree(Data(), AutoExpandMode.AllNodesExpanded)));
            Assert.Equal("A B", Rows(Tree(Data(), AutoExpandMode.AllNodesExpanded, child: "Hijos")));
            Assert.Equal("", Rows(Tree(null)));
        }

        [Fact]
        public void Tapping_a_node_raises_ItemTapped_then_expands_or_collapses_it()
        {
            var data = Data();
            var tree = Tree(data);
            var a = Tap(tree, "A");
            Assert.Same(data[0], a.Content);
            Assert.Equal("A A1 A2 B", Rows(tree));
            Tap(tree, "A2");
            Assert.Equal("A A1 A2 A2x B", Rows(tree));
            Tap(tree, "A");
            Assert.Equal("A B", Rows(tree));
            Tap(tree, "A");   // A2 keeps its own state
            Assert.Equal("A A1 A2 A2x B", Rows(tree));

            var b = Tap(tree, "B");   // a leaf stays collapsed
            Assert.False(b.IsExpanded);
            Assert.Equal("A A1 A2 A2x B", Rows(tree));

            tree.CollapseNode(a);
            Assert.Equal("A B", Rows(tree));
            tree.ExpandNode(a);
            Assert.Equal("A A1 A2 A2x B", Rows(tree));
        }

        [Fact]
        public void Rows_follow_changes_of_the_items_and_of_their_properties()
        {
            var data = Data();
            var tree = Tree(data, AutoExpandMode.RootNodesExpanded);
            data.Add(D("C"));
            data[0].Archivos.RemoveAt(0);
            Assert.Equal("A A2 B C", Rows(tree));

            data[0].Archivos = new ObservableCollection<FileManagerDocument> { D("N1"), D("N2") };
            data[1].Titulo = "B2";
            Assert.Equal("A N1 N2 B2 C", Rows(tree));
        }
    }
}
