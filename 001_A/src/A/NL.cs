namespace A
{
    /// <summary>
    /// Proxy: new Button().
    /// </summary>
    internal sealed class NL
    {
        internal static System.Windows.Forms.Button A()
        {
            return new System.Windows.Forms.Button();
        }
    }
}
