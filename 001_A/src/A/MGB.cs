/*
 * Copies the stream's whole contents into a new byte array, whatever its Position.
 */
namespace A
{
    /// <summary>
    /// Proxy: MemoryStream.ToArray.
    /// </summary>
    internal sealed class MGB
    {
        internal static byte[] A(System.IO.MemoryStream stream)
        {
            return stream.ToArray();
        }
    }
}
