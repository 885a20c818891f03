namespace A
{
    /// <summary>
    /// Proxy: string.Substring(int, int).
    /// </summary>
    internal sealed class WG
    {
        internal static string A(string text, int start, int length)
        {
            return text.Substring(start, length);
        }
    }
}
