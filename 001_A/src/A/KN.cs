/*
 * Turns a runtime type handle, such as typeof yields, into its Type object.
 */
namespace A
{
    /// <summary>
    /// Proxy: Type.GetTypeFromHandle.
    /// </summary>
    internal sealed class KN
    {
        internal static System.Type A(System.RuntimeTypeHandle handle)
        {
            return System.Type.GetTypeFromHandle(handle);
        }
    }
}
