/*
 * A data template whose content is defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarHeader : DataTemplate
    {
        public CalendarHeader()
        {
            // Loads the XAML-declared content into the template; it must run at construction.
            InitializeComponent();
        }
    }
}
