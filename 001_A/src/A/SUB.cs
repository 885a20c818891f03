namespace A
{
    /// <summary>
    /// Proxy: new object().
    /// </summary>
    internal sealed class SUB
    {
        internal static object A()
        {
            return new object();
        }
    }
}
