namespace A
{
    /// <summary>
    /// Proxy: SymmetricAlgorithm.IV {set}. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class IVB
    {
        internal static void A(System.Security.Cryptography.DESCryptoServiceProvider des, byte[] iv)
        {
            throw new System.NotSupportedException();
        }
    }
}
