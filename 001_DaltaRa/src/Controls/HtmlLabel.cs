/*
 * Renders an HTML string as Xamarin.Forms views. Each change to Text triggers Redibujar, which
 * parses the markup with HtmlAgilityPack and hands the document node to HtmlConverter.ToLabels
 * along with DefaultTextColor. Each returned group becomes a FlexLayout of its word labels, and
 * groups flagged as blockquotes are wrapped by asBlockQuote with a left bar. All rows are stacked
 * in one inner StackLayout, which becomes the control's only child.
 */
using System.Diagnostics;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using System.Linq;
using DaltaRa.Converters;

namespace DaltaRa.Controls
{
    public class HtmlLabel : StackLayout
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(HtmlLabel));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Defaults to black. Changing it alone does not redraw, because only a change to Text
        /// calls Redibujar.
        /// </summary>
        public static readonly BindableProperty DefaultTextColorProperty = 
            BindableProperty.Create("DefaultTextColor", typeof(Color), typeof(HtmlLabel), Color.Black);
        public Color DefaultTextColor
        {
            get { return (Color)GetValue(DefaultTextColorProperty); }
            set { SetValue(DefaultTextColorProperty, value); }
        }

        public HtmlLabel()
        {

        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Text")
            {
                Redibujar();
            }
        }

        public void Redibujar()
        {
       
            // Children are cleared before parsing, so after any exception the control stays empty
            // instead of showing the previous content.
            Children.Clear();

            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                var doc = new HtmlDocument();
                doc.LoadHtml(Text);

                // Each group carries its own justification, direction, wrap and blockquote flag,
                // and it becomes one row of the stack.
                var flexLabels = HtmlConverter.ToLabels(doc.DocumentNode, DefaultTextColor);

                int n = 1;
                StackLayout sl = new StackLayout();
                // Headless layouts get no native view of their own, which flattens the native
                // tree. As a result they cannot show their own background or take gestures.
                CompressedLayout.SetIsHeadless(sl, true);
                foreach (var fl in flexLabels)
                {
                    var flexLayout = new FlexLayout
                    {
                        JustifyContent = fl.Justify,
                        Direction = fl.Direction,
                        Wrap = fl.Wrap,
                    };
                    CompressedLayout.SetIsHeadless(flexLayout, true);

                    foreach (var label in fl.Words.ToList())
                    {
                        flexLayout.Children.Add(label);
                    }

                    if (fl.inBlockQuote)
                    {
                        sl.Children.Add(asBlockQuote(flexLayout));
                    }
                    else
                    {
                        sl.Children.Add(flexLayout);
                    }

                    n++;
                }

                Children.Add(sl);

                stopWatch.Stop();
            }
            catch(System.Exception)
            {

            }

        }

        /// <summary>
        /// Wraps a view in a one-row grid. The first column is a fixed 2-unit column holding a
        /// black BoxView as the quote bar. The second column takes the remaining width, because a
        /// ColumnDefinition without a Width defaults to star.
        /// </summary>
        public Grid asBlockQuote(View label)
        {
            Grid gd = new Grid();

            gd.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });

            gd.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Absolute)
            });
            gd.ColumnDefinitions.Add(new ColumnDefinition());
            CompressedLayout.SetIsHeadless(gd, true);

            BoxView bv = new BoxView
            {
                WidthRequest = 2,
                Color = Color.Black
            };

            gd.Children.Add(bv, 0, 0);


            gd.Children.Add(label, 1, 0);

            return gd;

        }

    }
}
