/*
 * Creates a resource manager that looks up resources named after the given type, as designer-built
 * forms use.
 */
namespace A
{
    /// <summary>
    /// Proxy: new ComponentResourceManager(Type).
    /// </summary>
    internal sealed class JN
    {
        internal static System.ComponentModel.ComponentResourceManager A(System.Type type)
        {
            return new System.ComponentModel.ComponentResourceManager(type);
        }
    }
}
