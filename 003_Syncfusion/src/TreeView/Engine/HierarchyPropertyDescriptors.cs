using System.Collections.Generic;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represent a collection of hierarchy descriptors
    /// </summary>
    public class HierarchyPropertyDescriptors : List<HierarchyPropertyDescriptor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyPropertyDescriptors"/> class.
        /// </summary>
        public HierarchyPropertyDescriptors()
        {

        }
    }
}
