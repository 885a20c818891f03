namespace A
{
    /// <summary>
    /// Proxy: new Label().
    /// </summary>
    internal sealed class PL
    {
        internal static System.Windows.Forms.Label A()
        {
            return new System.Windows.Forms.Label();
        }
    }
}
