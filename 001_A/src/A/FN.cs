/*
 * Looks up a named object, such as an image, in a resource manager, giving null when absent.
 */
namespace A
{
    /// <summary>
    /// Proxy: ResourceManager.GetObject.
    /// </summary>
    internal sealed class FN
    {
        internal static object A(System.Resources.ResourceManager resources, string name)
        {
            return resources.GetObject(name);
        }
    }
}
