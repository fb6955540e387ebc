using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Syncfusion.TreeView.Engine
{                
    /// <summary>
    /// Class for extended IEnumereable collections
    /// </summary>
    [Preserve(AllMembers = true)]
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Each method extension for IEnumerable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items">Represent the collection</param>
        /// <param name="action">Represent the action</param>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // Both arguments are checked before any item is read, so a null action throws even for
            // an empty sequence.
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            // Items run in enumeration order, and an exception from the action stops the loop.
            foreach (var item in items)
            {
                action(item);
            }
        }
    }   
}
