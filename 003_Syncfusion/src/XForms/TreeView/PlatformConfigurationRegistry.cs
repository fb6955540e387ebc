using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Represents an element configuration registry.
    /// </summary>
    internal class PlatformConfigurationRegistry<TElement> : IElementConfiguration<TElement> where TElement : Element
    {
        /// <summary>
        /// An element for configuring.
        /// </summary>
        private readonly TElement element;

        /// <summary>
        /// A registered platform-specific behaviors container.
        /// </summary>
        private readonly Dictionary<Type, object> platformSpecifics = new Dictionary<Type, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformConfigurationRegistry{TElement}"/> class.
        /// </summary>
        /// <param name="element">An element for configuring.</param>
        internal PlatformConfigurationRegistry(TElement element)
        {
            // Every configuration created by On<T> wraps this one element.
            this.element = element;
        }

        /// <summary>
        /// Gets a type-switched platform-specific element configuration.
        /// </summary>
        /// <typeparam name="T">A platform type <see cref="IConfigPlatform"/>.</typeparam>
        /// <returns>A platform-specific element configuration.</returns>
        public IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform
        {
            // One configuration is cached per platform type, so repeated On<T>() calls for the
            // same T return the same instance.
            if (this.platformSpecifics.ContainsKey(typeof(T)))
            {
                // The cast holds because the entry under typeof(T) is only ever added below,
                // created for that same T.
                return (IPlatformElementConfiguration<T, TElement>)this.platformSpecifics[typeof(T)];
            }

            var config = Configuration<T, TElement>.Create(this.element);
            this.platformSpecifics.Add(typeof(T), config);
            return config;
        }
    }
}
