/*
 * Builds a horizontal contact row with three parts. First is a 40x40 coloured circle showing the
 * first letter of the contact's name. Next is a name column that grows to fill the width. Last
 * come mail and phone icons, added only for the details the contact has. The icons and the contact
 * are exposed as public fields, letting outside code attach gestures and tell which contact a row
 * shows.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure
{
    public class ContactoStackLy : StackLayout
    {
        /// <summary>
        /// Created in every case but added to the row only when contacto.telefono is non-empty;
        /// otherwise a gesture attached to it never fires.
        /// </summary>
        public Image phoneIcon;
        public Image mailIcon;
        public Contacto contacto;
        public ContactoStackLy(Contacto contacto,Color color)
        {
            this.contacto = contacto;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(10, 10, 10, 10);
            Orientation = StackOrientation.Horizontal;
            Image img = new Image
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Source = ""
            };
            // contacto.nombre must be non-empty, because indexing [0] throws on an empty string;
            // the + "" turns the char into a string.
            Label lbl = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize =30,
                TextColor = Color.White,
                Text = contacto.nombre[0] + "",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            
            phoneIcon = new Image
            {
                Source = "phone_dark",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                Margin = 5
            };
            mailIcon = new Image
            {
                Source = "mail_dark",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                Margin = 5
            };

            Children.Add(new StackLayout
            {
                Spacing = 0,
                HeightRequest = 40,
                WidthRequest = 40,
                MinimumWidthRequest = 40,
                MinimumHeightRequest = 40,
                Children = {
                    new Frame
                    {
                        // The caller-supplied colour fills a frame whose CornerRadius is half its
                        // 40-unit size, drawing a circle behind the initial.
                        BackgroundColor = color,
                        HasShadow = false,
                        CornerRadius =20,
                        Margin =0,
                        Padding = 0,
                        Content = lbl,
                        HeightRequest =40,
                        WidthRequest =40,
                        MinimumHeightRequest = 40,
                        MinimumWidthRequest = 40
                    }
                }
            });
            // The cast below relies on this being the second child, right after the avatar stack;
            // inserting a child before it would make Children[1] a different view.
            Children.Add(new StackLayout
            {
                Margin = new Thickness(10, 0, 0, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            });
            ((StackLayout)Children[1]).Children.Add(
                new Label
                {
                    Text = contacto.nombre + " " + contacto.apellido,
                    TextColor = Color.FromHex("#4D4D4D"),
                    FontSize = 19,
                    FontAttributes =FontAttributes.Bold
                }

            );
            // Mail is added before phone, so when both exist the mail icon sits left of the phone
            // icon at the row's end.
            if (!string.IsNullOrEmpty(contacto.email))
            {
                Children.Add(mailIcon);
            }
            if (!string.IsNullOrEmpty(contacto.telefono))
            {
                Children.Add(phoneIcon);
            }
        }
    }
}
