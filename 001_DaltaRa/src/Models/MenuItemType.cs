/*
 * The two menu entry kinds, Welcome and Calendar, as enum values.
 */
namespace DaltaRa.Models
{
    public enum MenuItemType
    {
        Welcome,
        Calendar
    }
}
