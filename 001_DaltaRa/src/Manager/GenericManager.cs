/*
 * True when the text parses as a double in the current culture.
 */
namespace DaltaRa.Manager
{
    public static class GenericManager
    {
        public static bool isNumeric(string text)
        {
            double result;
            return double.TryParse(text, out result);
        }
    }
}
