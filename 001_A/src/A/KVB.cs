namespace A
{
    /// <summary>
    /// Proxy: new DESCryptoServiceProvider(). The string table is hidden and is not decoded here: this proxy of HG's unpacker does not run.
    /// </summary>
    internal sealed class KVB
    {
        internal static System.Security.Cryptography.DESCryptoServiceProvider A()
        {
            throw new System.NotSupportedException();
        }
    }
}
