namespace A
{
    /// <summary>
    /// Proxy: SymmetricAlgorithm.CreateDecryptor. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class HVB
    {
        internal static System.Security.Cryptography.ICryptoTransform A(System.Security.Cryptography.DESCryptoServiceProvider des)
        {
            throw new System.NotSupportedException();
        }
    }
}
