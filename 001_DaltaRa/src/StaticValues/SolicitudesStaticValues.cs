/*
 * Shared title color, title font size and the day-month-year date pattern for display.
 */
using Xamarin.Forms;

namespace DaltaRa.StaticValues
{
    public static class SolicitudesStaticValues
    {
        public static Color COLOR_TITULOS = Color.FromHex("#3B3838");
        public static int TITLE_FONT_SIZE = 18;

        public static string DATE_FORMAT = "dd-MM-yyyy";
    }
}
