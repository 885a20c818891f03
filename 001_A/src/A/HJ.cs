namespace A
{
    /// <summary>
    /// Proxy: string !=.
    /// </summary>
    internal sealed class HJ
    {
        internal static bool A(string a, string b)
        {
            return a != b;
        }
    }
}
