/*
 * Opens an embedded resource of the assembly by its full name, or returns null when it is absent.
 */
namespace A
{
    /// <summary>
    /// Proxy: Assembly.GetManifestResourceStream.
    /// </summary>
    internal sealed class XAB
    {
        internal static System.IO.Stream A(System.Reflection.Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }
    }
}
