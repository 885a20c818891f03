/*
 * Turns a long into its eight bytes, in the machine's byte order.
 */
namespace A
{
    /// <summary>
    /// Proxy: BitConverter.GetBytes(long).
    /// </summary>
    internal sealed class XUB
    {
        internal static byte[] A(long value)
        {
            return System.BitConverter.GetBytes(value);
        }
    }
}
