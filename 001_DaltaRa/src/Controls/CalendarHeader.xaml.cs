using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Controls/CalendarHeader.xaml")]
    public partial class CalendarHeader : DataTemplate
    {
        public CalendarHeader()
        {
            // Loads the header layout from CalendarHeader.xaml; without it the template stays
            // empty.
            InitializeComponent();
        }
    }
}
