/*
 * Reads up to count bytes into the buffer at offset and returns how many were read, 0 at the end.
 */
namespace A
{
    /// <summary>
    /// Proxy: Stream.Read.
    /// </summary>
    internal sealed class VAB
    {
        internal static int A(System.IO.Stream stream, byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }
    }
}
