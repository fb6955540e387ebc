using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Syncfusion.XForms.TreeView.PlatformConfiguration.WindowsSpecific
{
    /// <summary>
    /// Represents the platform specific contract for the <see cref="SfTreeView"/> class for Windows.
    /// </summary>
    public static class TreeView
    {
        /// <summary>
        /// Identifies the HoldGesture Windows-specific bindable property.
        /// </summary>
        public static readonly BindableProperty HoldGestureProperty =
            BindableProperty.CreateAttached("HoldGesture", typeof(HoldGestureSettings), typeof(TreeView), HoldGestureSettings.Hold);

        /// <summary>
        /// Gets the value of the HoldGesture Windows-specific bindable property of the <see cref="SfTreeView"/> class.
        /// </summary>
        /// <param name="element">Represents the <see cref="BindableObject"/> instance.</param>
        /// <returns>Returns the value of the property <see cref="HoldGestureProperty"/>.</returns>
        public static HoldGestureSettings GetHoldGesture(BindableObject element)
        {
            // The cast unboxes the stored value; an element that never had the property set yields
            // Hold, the default given when the property was created.
            return (HoldGestureSettings)element?.GetValue(HoldGestureProperty);
        }

        /// <summary>
        /// A fluent method extension that sets the value of the HoldGesture Windows-specific bindable property of the <see cref="SfTreeView"/> class.
        /// </summary>
        /// <param name="config">The instance of the current <see cref="IPlatformElementConfiguration{T, TElement}"/>.</param>
        /// <param name="value">The value for the <see cref="HoldGestureProperty"/>.</param>
        /// <returns>Returns the same <see cref="IPlatformElementConfiguration{T, TElement}"/> instance.</returns>        
        public static IPlatformElementConfiguration<Windows, SfTreeView> SetHoldGesture(this IPlatformElementConfiguration<Windows, SfTreeView> config, HoldGestureSettings value)
        {           
            // A null config is handed back unchanged and nothing is set, so a chained call does
            // not throw here.
            if (config != null)
                SetHoldGesture(config.Element, value);
            return config;
        }

        /// <summary>
        /// Unlike the extension above, this overload does not check for null; element must not be
        /// null.
        /// </summary>
        internal static void SetHoldGesture(BindableObject element, HoldGestureSettings value)
        {
            element.SetValue(HoldGestureProperty, value);
        }

        internal static HoldGestureSettings HoldGesture(this IPlatformElementConfiguration<Windows, SfTreeView> config)
        {
            // config is dereferenced directly, so it must not be null.
            return GetHoldGesture(config.Element);
        }

    }

}
