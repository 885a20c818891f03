namespace A
{
    /// <summary>
    /// Proxy: ICryptoTransform.TransformBlock. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class EVB
    {
        internal static int A(System.Security.Cryptography.ICryptoTransform transform, byte[] input, int offset, int count, byte[] output, int outputOffset)
        {
            throw new System.NotSupportedException();
        }
    }
}
