using System;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represent properties of HierarchyPropertyDescriptors
    /// </summary>
    public class HierarchyPropertyDescriptor
    {
        /// <summary>
        /// Gets or sets the target type.
        /// </summary>
        /// <value>
        /// The type of the target.
        /// </value>
        public Type TargetType { get; set; }

        /// <summary>
        /// Gets or sets the name of the child property.
        /// </summary>
        /// <value>
        /// The name of the child property.
        /// </value>
        public string ChildPropertyName { get; set; }
    }
}
