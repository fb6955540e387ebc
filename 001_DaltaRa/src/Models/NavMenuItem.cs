/*
 * Menu entry pairing a MenuItemType id with its display title.
 */
namespace DaltaRa.Models
{
    public class NavMenuItem
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
    }
}
