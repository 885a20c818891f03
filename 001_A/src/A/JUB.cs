/*
 * Creates a controller for the local Windows service with the given name, to read or change its
 * state.
 */
namespace A
{
    /// <summary>
    /// Proxy: new ServiceController(string).
    /// </summary>
    internal sealed class JUB
    {
        internal static System.ServiceProcess.ServiceController A(string name)
        {
            return new System.ServiceProcess.ServiceController(name);
        }
    }
}
