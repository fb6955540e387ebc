/*
 * Shows one SolicitudJefatura as a white rounded card: its title, one line per value from
 * getListaValores, and a closing state line. getValuesPorTipo turns each value into a label and
 * makes values flagged as URLs blue and tappable. Title and state are bold dark grey, and plain
 * values are a lighter grey.
 */
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure
{
    public class SolicitudView : Frame
    {
        public SolicitudView(SolicitudJefatura solicitudJefatura)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = 10;
            HasShadow = false;
            Margin = 5;
            BackgroundColor = Color.White;
            CornerRadius = 10;

            StackLayout stackLayoutMain = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };

            StackLayout labels = new StackLayout();
            labels.HorizontalOptions = LayoutOptions.FillAndExpand;
            labels.Children.Add(new Label()
            {
                Text = solicitudJefatura.tituloSolicitud,
                FontAttributes = FontAttributes.Bold,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                TextColor = Color.FromHex("#3B3838")
            });

            // The values sit between title and state, in the order getListaValores returns them.
            labels.Children.Add(getValuesPorTipo(solicitudJefatura));

            labels.Children.Add(new Label()
            {
                Text = "Estado: " + solicitudJefatura.state,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#3B3838"),
            });

            stackLayoutMain.Children.Add(labels);

            this.Content = stackLayoutMain;
        }

        /// <summary>
        /// Returns an empty StackLayout when the list is empty, and the card then shows only title
        /// and state.
        /// </summary>
        View getValuesPorTipo(SolicitudJefatura solicitudJefatura)
        {

            StackLayout stackLayout = new StackLayout();

            foreach (var valSolicitud in solicitudJefatura.getListaValores())
            {
                if (valSolicitud.esUrl)
                {
                    Label label = new Label()
                    {
                        Text = valSolicitud.valor,
                        FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                        TextColor = Color.Blue,
                    };
                    // The text shown is valor while the target opened is url, so the two may
                    // differ; a failed launch shows a generic alert instead of throwing. Each
                    // label captures its own loop item, so a tap opens that item's url.
                    label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
                    {
                        try { await Xamarin.Essentials.Launcher.OpenAsync(valSolicitud.url); }
                        catch { await App.Current.MainPage.DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok"); }
                    }) });

                    stackLayout.Children.Add(label);
                    // Skips the plain grey label so that a URL value appears only once.
                    continue;
                }
                stackLayout.Children.Add(new Label()
                {
                    Text = valSolicitud.valor,
                    FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                    TextColor = Color.FromHex("888888")
                });
            }
            return stackLayout;
        }
    }
}
