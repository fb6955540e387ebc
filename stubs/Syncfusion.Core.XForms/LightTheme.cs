// Stand-in for Syncfusion's LightTheme (Syncfusion.Core.XForms): a resource dictionary to merge; it holds no keys,
// as nothing in 001 reads one from it.
using Xamarin.Forms;

namespace Syncfusion.XForms.Themes
{
    public class LightTheme : ResourceDictionary { }
}
