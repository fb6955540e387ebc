using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// Represents the contract for getting DLR engine level logic so that objects can participate in the TreeView binding.
    /// </summary>
    internal interface IDynamicMetaObjectProvider
    {
        /// <summary>
        /// Gets the providers meta data.
        /// </summary>
        /// <param name="parameter">The instance from which to retrieve.</param>
        /// <returns>The retrieved meta data.</returns>
        DynamicMetaObject GetMetaObject(Expression parameter);
    }
}
