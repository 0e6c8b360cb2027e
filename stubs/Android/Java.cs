// Stands in for Mono.Android's Java.Lang.Object and Android.Runtime: the base of the Java binding types.
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
