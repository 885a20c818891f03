namespace A
{
    /// <summary>
    /// Proxy: Stream.Position {get}.
    /// </summary>
    internal sealed class ZUB
    {
        internal static long A(System.IO.Stream stream)
        {
            return stream.Position;
        }
    }
}
