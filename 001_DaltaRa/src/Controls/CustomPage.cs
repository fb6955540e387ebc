/*
 * A page that tracks in isPresented whether it is on screen: OnAppearing sets it true and
 * OnDisappearing sets it false.
 */
using Xamarin.Forms;

namespace DaltaRa.Controls
{
    public class CustomPage : Page
    {
        public CustomPage()
        {
        }

        public bool isPresented { get; set; }

        protected override void OnAppearing()
        {
            isPresented = true;
        }

        protected override void OnDisappearing()
        {
            isPresented = false;
        }
    }
}
