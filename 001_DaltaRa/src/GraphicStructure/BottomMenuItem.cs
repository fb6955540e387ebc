/*
 * Builds one row of a vertical menu for an ItemMenu. The constructor takes the full flat menu list
 * and picks this item's children by matching their menuIdPadre to the item's menuId. The row
 * stacks three parts: a horizontal line with the item's name in bold white, a hidden, indented
 * container for children, and a thin white separator. The expand icon and the child container are
 * added only when at least one child exists. The constructor leaves the child container empty and
 * hidden.
 */
using System.Collections.Generic;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure
{
    public class BottomMenuItem : StackLayout
    {
        public StackLayout hijosContent;
        public ItemMenu item;
        public List<ItemMenu> itemsHijos;

        public Image img;

        public BottomMenuItem(ItemMenu item, List<ItemMenu> menu)
        {
            this.item = item;
            // FindAll returns an empty list rather than null when nothing matches, so a leaf item
            // gets Count 0. For example, an item with menuId 3 collects every entry whose
            // menuIdPadre is 3.
            itemsHijos = menu.FindAll(i => i.menuIdPadre == item.menuId);

            img = new Image
            {
                Source = "expand_icon",
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.Center,
            };

            // The 30-unit left padding indents any children placed here under their parent's
            // label.
            hijosContent = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(30,0,0,0)
            };

            StackLayout container = new StackLayout
            {
                Margin = new Thickness(0,4,0,4),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                 {
                    new Label{Text = item.nombre, FontSize = 18,  TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold},
                }
            };

            if (itemsHijos != null && itemsHijos.Count > 0)
            {
                container.Children.Add(img);
            }

            // The 15-unit top margin spaces this row from the previous one.
            Margin = new Thickness(0,15,0,0);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Children.Add(container);

            if (itemsHijos != null && itemsHijos.Count > 0)
            {
                Children.Add(hijosContent);
            }

            // A 0.5-high white StackLayout acts as the divider drawn under every row, leaf or
            // parent.
            Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 0.5,
                BackgroundColor = Color.White
            });

        }
  
    }
}
