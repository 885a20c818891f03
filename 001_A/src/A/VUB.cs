/*
 * Returns an assembly's display name: its simple name, version, culture and public key token.
 */
namespace A
{
    /// <summary>
    /// Proxy: Assembly.FullName.
    /// </summary>
    internal sealed class VUB
    {
        internal static string A(System.Reflection.Assembly assembly)
        {
            return assembly.FullName;
        }
    }
}
