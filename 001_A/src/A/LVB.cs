/*
 * Reads one byte from the stream, returned as 0 to 255, or -1 at the end.
 */
namespace A
{
    /// <summary>
    /// Proxy: Stream.ReadByte.
    /// </summary>
    internal sealed class LVB
    {
        internal static int A(System.IO.Stream stream)
        {
            return stream.ReadByte();
        }
    }
}
