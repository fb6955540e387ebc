using DaltaRa.Platform;
using DaltaRa.Views;

namespace DaltaRa.Droid.Services
{
    /// <summary>
    /// Ends the program.
    /// </summary>
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            Phone.Quit();
        }
    }
}
