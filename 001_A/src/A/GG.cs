namespace A
{
    /// <summary>
    /// Proxy: called first at start-up; nothing to prepare here.
    /// </summary>
    internal sealed class GG
    {
        internal static void cie()
        {
        }
    }
}
