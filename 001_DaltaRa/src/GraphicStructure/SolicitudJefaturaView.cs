/*
 * Shows one SolicitudJefatura as a white rounded card. The card holds the requester's full name in
 * bold, the request title, a list of the request's values, and a two-column row with approve and
 * reject buttons. getValuesPorTipo turns each entry from getListaValores into a label and makes
 * URL entries tappable, so they open through the system launcher. The buttons are public fields
 * with no handlers here, so the code creating the view must attach Clicked handlers for them to
 * act.
 */
using System;
using Xamarin.Forms;
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using Xamarin.Essentials;

namespace DaltaRa.GraphicStructure
{

    public class SolicitudJefaturaView : Frame
    {
        public Button aprobarButton;
        public Button rechazarButton;

        public SolicitudJefaturaView(SolicitudJefatura solicitudJefatura)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = 10;
            HasShadow = false;
            Margin = 5;
            BackgroundColor = Color.White;
            CornerRadius = 10f;
            aprobarButton = new Button
            {
                Text = "Aprobar",
                BackgroundColor = Color.FromHex("#3f8b40"),
                TextColor = Color.White,
                HeightRequest =35,
                WidthRequest =110,
                Margin = 5
            };
            rechazarButton = new Button
            {
                Text ="Rechazar",
                BackgroundColor = Color.FromHex("#d82e20"),
                TextColor = Color.White,
                HeightRequest = 35,
                WidthRequest =110,
                Margin =5
            };

            
            // Two default ColumnDefinitions split the width into equal star-sized halves;
            // Children.Add(view, column, row) puts approve on the left and reject on the right,
            // both in row 0.
            Grid gridPrincipal = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition(),new ColumnDefinition()
                }
            };
            gridPrincipal.Children.Add(aprobarButton, 0, 0);
            gridPrincipal.Children.Add(rechazarButton, 1, 0);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Label
                            {
                                // nombres and apellidos are joined with a single space; a null
                                // part concatenates as an empty string.
                                Text = solicitudJefatura.nombres +" "+solicitudJefatura.apellidos,
                                FontAttributes = FontAttributes.Bold,
                                FontSize =SolicitudesStaticValues.TITLE_FONT_SIZE,
                                TextColor = Color.FromHex("#3B3838")
                            },
                            new Label
                            {
                                Text = solicitudJefatura.tituloSolicitud,
                                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE
                            },
                            getValuesPorTipo(solicitudJefatura)
                        }
                    },
                    //...Grid aprobar rechazar
                    gridPrincipal
                }
            };
        }

        /// <summary>
        /// Returns a vertical stack with one label per value, in the order getListaValores gives
        /// them; an empty list yields an empty stack.
        /// </summary>
        private View getValuesPorTipo(SolicitudJefatura solicitudJefatura)
        {
            StackLayout stackItem = new StackLayout();
            foreach(ValorSolicitudJefatura value in solicitudJefatura.getListaValores())
            {
                // For URL entries the label shows valor, but a tap opens value.url; the foreach
                // variable is fresh on each pass, so every label opens its own entry's URL.
                if (value.esUrl)
                {
                    var lbl = new Label
                    {
                        Text = value.valor,
                        FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                        TextColor = Color.Blue,
                        Margin = new Thickness(0,5)
                    };

                    lbl.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            // Any exception from Launcher.OpenAsync is caught here and shown as a
                            // generic retry alert on the current main page, so it does not escape
                            // the async command.
                            try
                            {
                                await Launcher.OpenAsync(value.url);
                                    
                            }catch(Exception)
                            {
                                await App.Current.MainPage.DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                            }
                        })
                    });


                    stackItem.Children.Add(
                        lbl
                    );

                }
                else
                {
                    // Plain values are shown in grey and have no gesture attached.
                    stackItem.Children.Add(new Label
                    {
                        Text = value.valor,
                        FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                        TextColor = Color.FromHex("#888888")
                    });
                }
            }

            return stackItem;
        }

    }
}
