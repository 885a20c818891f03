/*
 * Returns a new random GUID from Guid.NewGuid on each call.
 */
namespace A
{
    /// <summary>
    /// Proxy: Guid.NewGuid.
    /// </summary>
    internal sealed class BT
    {
        internal static System.Guid A()
        {
            return System.Guid.NewGuid();
        }
    }
}
