// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: no Android resources to renumber here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
