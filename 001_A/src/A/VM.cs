/*
 * Creates a UTF-8 encoding that writes a byte order mark only when the flag is true.
 */
namespace A
{
    /// <summary>
    /// Proxy: new UTF8Encoding(bool).
    /// </summary>
    internal sealed class VM
    {
        internal static System.Text.UTF8Encoding A(bool emitIdentifier)
        {
            return new System.Text.UTF8Encoding(emitIdentifier);
        }
    }
}
