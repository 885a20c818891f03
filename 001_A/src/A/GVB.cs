namespace A
{
    /// <summary>
    /// Proxy: ICryptoTransform.OutputBlockSize. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class GVB
    {
        internal static int A(System.Security.Cryptography.ICryptoTransform transform)
        {
            throw new System.NotSupportedException();
        }
    }
}
