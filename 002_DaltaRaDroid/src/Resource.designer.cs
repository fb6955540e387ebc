#pragma warning disable 1591

namespace DaltaRa.Droid {
    
    
    /// <summary>
    /// Clase que almacena los recursos de la aplicación.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.1.111")]
    public partial class Resource {
        static Resource() {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591
