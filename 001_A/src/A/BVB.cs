namespace A
{
    /// <summary>
    /// Proxy: new DeflateStream(Stream, CompressionMode). The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class BVB
    {
        internal static System.IO.Compression.DeflateStream A(System.IO.Stream stream, System.IO.Compression.CompressionMode mode)
        {
            throw new System.NotSupportedException();
        }
    }
}
