/*
 * Contract to close the application. Preserve keeps all its members from being stripped by the
 * linker.
 */
using Xamarin.Forms.Internals;

namespace DaltaRa.Views
{
    [Preserve(AllMembers = true)]
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
