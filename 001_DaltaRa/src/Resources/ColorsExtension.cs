/*
 * XAML markup extension that looks up a color key in the AppColors resources and parses the stored
 * hex text into a Color.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Resources
{
    [ContentProperty("color")]
    public class ColorsExtension : IMarkupExtension
    {
        private const string ResourceId = "DaltaRa.Resources.AppColors";

        public string color { get; set; }



        /// <summary>
        /// A null key, or any exception such as from a missing key or bad hex text, yields
        /// Transparent instead of an error.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                if (color == null)
                {
                    return Color.Transparent;
                }

                var resourceManager = new ResourceManager(ResourceId, typeof(ColorsExtension).GetTypeInfo().Assembly);
                string stringColor = resourceManager.GetString(color);
                return Color.FromHex(stringColor);
            }
            catch (Exception)
            {
                return Color.Transparent;
            }
        }
    }
}
