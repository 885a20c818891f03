namespace A
{
    /// <summary>
    /// Proxy: new Panel().
    /// </summary>
    internal sealed class HN
    {
        internal static System.Windows.Forms.Panel A()
        {
            return new System.Windows.Forms.Panel();
        }
    }
}
