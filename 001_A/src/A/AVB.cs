/*
 * Writes count bytes of the buffer, starting at offset, to the given stream.
 */
namespace A
{
    /// <summary>
    /// Proxy: Stream.Write.
    /// </summary>
    internal sealed class AVB
    {
        internal static void A(System.IO.Stream stream, byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }
    }
}
