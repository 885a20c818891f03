namespace A
{
    /// <summary>
    /// Proxy: string.Length.
    /// </summary>
    internal sealed class IH
    {
        internal static int A(string text)
        {
            return text.Length;
        }
    }
}
