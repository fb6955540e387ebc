/*
 * Builds one list entry for a Widget: a horizontal row with a text column on the left and a 50x50
 * thumbnail on the right, followed by a thin separator. The text column puts an optional pin icon
 * beside the title, above the short publication date. Values are assigned from the widget once
 * during construction with no bindings, so later changes to that widget do not update the view.
 */
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure
{
    public class MensajeStackLy : StackLayout
    {
        public MensajeStackLy(Widget widget)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(10, 5, 10, 5);
            Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        // FillAndExpand lets the text column take all the width the 50-unit
                        // thumbnail leaves; the date below the title uses the dd MMM pattern, with
                        // day and abbreviated month from the current culture and no year.
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new StackLayout
                            {
                                // Titles longer than two lines are cut with an ellipsis at the end
                                // through MaxLines and TailTruncation.
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Image
                                    {
                                        // The icon keeps its place only when fijado is true; when
                                        // it is false, IsVisible hides it and the title moves to
                                        // the start of the row.
                                        Source = "fijado_icon",
                                        IsVisible = widget.fijado,
                                        HorizontalOptions = LayoutOptions.Start,
                                        HeightRequest = 20,
                                        WidthRequest = 20
                                    },
                                    new Label
                                    {
                                        Text = widget.titulo,
                                        FontSize = 20,
                                        MaxLines = 2,
                                        LineBreakMode = LineBreakMode.TailTruncation,
                                        TextColor = Color.Black,
                                        FontAttributes = FontAttributes.Bold
                                    }
                                }
                            },
                            new Label
                            {
                                Text = widget.fechaPublicacion.ToString("dd MMM"),
                                FontSize = 13,
                                TextColor = Color.FromHex("#101010")
                            }
                        }
                    },
                    //...area imagen
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = 50,
                        WidthRequest = 50,
                        Children =
                        {
                            new Frame
                            {
                                // The frame gives the thumbnail CornerRadius 5 and a transparent
                                // border; AspectFill scales widget.imageUrl to cover the whole
                                // area, cropping what overflows.
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HasShadow = false,
                                CornerRadius =5,
                                Padding = 0,
                                Margin =0,
                                BorderColor = Color.Transparent,
                                Content = new Image
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Source = widget.imageUrl,
                                    Aspect = Aspect.AspectFill
                                }
                            }
                        }
                    }
                }
            });
            // The 1-unit separator sits 10 units below the row and spans the full width, dividing
            // consecutive entries.
            Children.Add(new StackLayout
            {
                BackgroundColor = Color.FromHex("#C8C7CC"),
                HeightRequest =1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin =new Thickness(0,10,0,0)
            });
        }
    }
}
