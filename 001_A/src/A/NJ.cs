namespace A
{
    /// <summary>
    /// Proxy: Hashtable indexer {set}.
    /// </summary>
    internal sealed class NJ
    {
        internal static void A(System.Collections.Hashtable table, object key, object value)
        {
            table[key] = value;
        }
    }
}
