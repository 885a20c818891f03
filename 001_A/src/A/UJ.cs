namespace A
{
    /// <summary>
    /// Proxy: new Hashtable().
    /// </summary>
    internal sealed class UJ
    {
        internal static System.Collections.Hashtable A()
        {
            return new System.Collections.Hashtable();
        }
    }
}
