namespace A
{
    /// <summary>
    /// Proxy: ICryptoTransform.InputBlockSize. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class FVB
    {
        internal static int A(System.Security.Cryptography.ICryptoTransform transform)
        {
            throw new System.NotSupportedException();
        }
    }
}
