/*
 * Returns the framework's UTF-8 encoding, whose preamble is a byte order mark.
 */
namespace A
{
    /// <summary>
    /// Proxy: Encoding.UTF8.
    /// </summary>
    internal sealed class VG
    {
        internal static System.Text.Encoding A()
        {
            return System.Text.Encoding.UTF8;
        }
    }
}
