namespace A
{
    /// <summary>
    /// Proxy: string indexer.
    /// </summary>
    internal sealed class ZG
    {
        internal static char A(string text, int index)
        {
            return text[index];
        }
    }
}
