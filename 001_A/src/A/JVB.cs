namespace A
{
    /// <summary>
    /// Proxy: SymmetricAlgorithm.Key {set}. The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class JVB
    {
        internal static void A(System.Security.Cryptography.DESCryptoServiceProvider des, byte[] key)
        {
            throw new System.NotSupportedException();
        }
    }
}
