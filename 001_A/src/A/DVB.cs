namespace A
{
    /// <summary>
    /// Proxy: ICryptoTransform.TransformFinalBlock. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class DVB
    {
        internal static byte[] A(System.Security.Cryptography.ICryptoTransform transform, byte[] input, int offset, int count)
        {
            throw new System.NotSupportedException();
        }
    }
}
