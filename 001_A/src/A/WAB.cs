/*
 * Returns a stream's length in bytes; streams that cannot seek throw.
 */
namespace A
{
    /// <summary>
    /// Proxy: Stream.Length.
    /// </summary>
    internal sealed class WAB
    {
        internal static long A(System.IO.Stream stream)
        {
            return stream.Length;
        }
    }
}
