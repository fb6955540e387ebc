/*
 * Declares a class with only an empty parameterless constructor and no other members.
 */
namespace DaltaRa.Controls
{
    public class ContentPage2
    {
        public ContentPage2()
        {
        }
    }
}
