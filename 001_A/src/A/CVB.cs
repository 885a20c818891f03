namespace A
{
    /// <summary>
    /// Proxy: MemoryStream.Capacity {set}.
    /// </summary>
    internal sealed class CVB
    {
        internal static void A(System.IO.MemoryStream stream, int capacity)
        {
            stream.Capacity = capacity;
        }
    }
}
