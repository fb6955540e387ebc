/*
 * Holds the address in the bindable Uri property as a plain string, not a parsed System.Uri, so it
 * is settable through binding.
 */
using System;
using Xamarin.Forms;

namespace DaltaRa.FormsVideoLibrary
{
    public class UriVideoSource : VideoSource
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(UriVideoSource));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
