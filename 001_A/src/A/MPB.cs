namespace A
{
    /// <summary>
    /// Proxy: Stream.Position {set}.
    /// </summary>
    internal sealed class MPB
    {
        internal static void A(System.IO.Stream stream, long position)
        {
            stream.Position = position;
        }
    }
}
