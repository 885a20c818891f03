namespace A
{
    /// <summary>
    /// Proxy: new MemoryStream(int).
    /// </summary>
    internal sealed class TUB
    {
        internal static System.IO.MemoryStream A(int capacity)
        {
            return new System.IO.MemoryStream(capacity);
        }
    }
}
