/*
 * Builds a collapsible card for one BukItem. A rounded grey frame wraps an SfExpander whose header
 * shows the item's nombreCaja and whose content is a white rounded frame holding one row per entry
 * in bukItem.items. GetItemLayout builds each row: texto on the left, valor on the right, an icon
 * when one is set, and a tap handler. Taps are reported through the public itemClicked handler
 * with the tapped BukDetalleItem as sender, so a page subscribes to it to react to a row.
 */
using System;
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using Xamarin.Forms;
using Syncfusion.XForms.Expander;

namespace DaltaRa.GraphicStructure
{
    public class BukItemView : Frame
    {
        public BukItem bukItem;
        /// <summary>
        /// Shared by every instance; because Color is a struct copied into each label, changing it
        /// affects only labels built afterwards.
        /// </summary>
        public static Color COLOR_TEXTO = Color.FromHex("#333333");
        /// <summary>
        /// Raised with the tapped BukDetalleItem as sender, not this view; it is read at tap time,
        /// so handlers attached after construction still fire.
        /// </summary>
        public EventHandler itemClicked;

        public BukItemView(BukItem bukItem)
        {
            this.bukItem = bukItem;
            Margin = new Thickness(0, 10, 0, 0);
            Padding = 1;
            CornerRadius = 15;
            HasShadow = false;
            BackgroundColor = Color.FromHex("#dddddd");
            

            // IsExpanded = true makes the card start open with its rows showing; the header
            // label's Margin of 10 keeps the title off the rounded edge.
            SfExpander sfExpander = new SfExpander
            {
                HeaderBackgroundColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                IsExpanded = true,
                Header = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new Label
                        {
                            Margin = 10,
                            TextColor = COLOR_TEXTO,
                            FontSize = 18,
                            Text = bukItem.nombreCaja,
                            FontAttributes = FontAttributes.Bold
                        }
                    }
                }
            };

            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin =0 ,
                Spacing = 0,
                Padding = 0
            };

            //...STACK DE ITEMS DEBEN IR CON PADDING 10,10

            foreach (BukDetalleItem detalle in bukItem.items)
            {
                // bukItem.items must not be null, or the foreach throws; an empty list gives an
                // expander whose white frame holds no rows.
                StackLayout detalleItem = GetItemLayout(detalle);
                stackLayout.Children.Add(detalleItem);
            }

            sfExpander.Content = new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = false,
                CornerRadius = 15,
                Padding = 10,
                Margin = 0,
                Content = stackLayout
            };


            Content = new Grid
            {
                Padding = 0,
                Margin = 0,
                Children = {
                    new StackLayout
                    {
                        Children= {
                            sfExpander
                        }
                    }
                }
            };

        }

        StackLayout GetItemLayout(BukDetalleItem bukDetalleItem)
        {
            var stackLayoutHeader = new StackLayout
            {
                Padding = 10,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label
                    {
                        TextColor = COLOR_TEXTO,
                        FontSize = 16,
                        Text = bukDetalleItem.texto,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    },
                    new Label
                    {
                        TextColor = COLOR_TEXTO,
                        FontSize = 16,
                        Text = bukDetalleItem.valor,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    }
                }
            };

            // The icon is appended after the valor label, so it sits at the far right of the row;
            // a null or empty icono adds nothing.
            if(!string.IsNullOrEmpty(bukDetalleItem.icono))
            {
                stackLayoutHeader.Children.Add(new Image
                {
                    HeightRequest =25,
                    WidthRequest = 25,
                    Source = bukDetalleItem.icono,VerticalOptions = LayoutOptions.Center
                });
            }

            //...aplicar item presionado
            stackLayoutHeader.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                // The lambda captures this row's bukDetalleItem, so each row reports its own item;
                // with no subscriber the null-conditional call makes the tap a no-op.
                itemClicked?.Invoke(bukDetalleItem, EventArgs.Empty);
                
            }) });

            
            //...devolver
            return stackLayoutHeader;
        }

    }
}
