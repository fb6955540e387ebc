/*
 * Renders one Comentario as a vertical block: a header row with a round 40x40 avatar beside the
 * user name and publication time, then the comment text, then a 1-unit-high divider. The avatar
 * loads from comentario.urlimagen. A non-caching URI source is preferred, so the picture is
 * downloaded each time rather than read from the image cache.
 */
using System;
using ImageCircle.Forms.Plugin.Abstractions;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure
{
    public class ComentarioStackLy : StackLayout
    {
        public ComentarioStackLy(Comentario comentario)
        {
            Padding = 10;
            BackgroundColor = Color.Transparent;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // This first source comes from the string conversion of urlimagen; it stays in place
            // only when the Uri construction below fails.
            CircleImage img = new CircleImage
            {
                Source = comentario.urlimagen,
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFill
            };

            // new Uri throws on a null, empty or relative string; the exception is swallowed, so
            // the source set above remains and the comment still renders.
            try
            {
                img.Source = new UriImageSource
                {
                    CachingEnabled = false,
                    Uri = new Uri(comentario.urlimagen)
                };
            }catch (Exception)
            {

            }
            Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        HeightRequest =40,
                        WidthRequest = 40,
                        Children =
                        {
                            new Frame
                            {
                                // CornerRadius 20 on a 40x40 frame makes it a circle; the grey
                                // background shows wherever the image draws nothing.
                                HasShadow =false,
                                CornerRadius =20,
                                Padding =0,
                                Margin =0,
                                BorderColor = Color.Transparent,
                                BackgroundColor = Color.FromHex("#cccccc"),
                                Content = img
                            }
                        }
                    },
                    //...texto comentario
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing =0,
                        Children =
                        {
                            new Label
                            {
                                // The date label below formats fechaPublicacion as HH:mm - dd MMM:
                                // a 24-hour time, then the day and an abbreviated month name from
                                // the current culture.
                                Text = comentario.userName,
                                FontSize = 20,
                                TextColor = Color.Black,
                                FontAttributes = FontAttributes.Bold
                            },
                            new Label
                            {
                                Text =comentario.fechaPublicacion.ToString("HH:mm - dd MMM"),
                                FontSize = 13,
                                TextColor = Color.FromHex("#545454")
                            }
                        }
                    }
                }
            });
            Children.Add(new Label
            {
                Text =comentario.texto,
                FontSize = 13,
                TextColor = Color.FromHex("#545454")
            });
            // A 1-unit-high stack filled with the text colour acts as a separator between
            // consecutive comments.
            Children.Add(new StackLayout
            {
                BackgroundColor = Color.FromHex("#545454"),
                HeightRequest =1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
        }
    }
}
