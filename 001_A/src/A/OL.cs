namespace A
{
    /// <summary>
    /// Proxy: new TextBox().
    /// </summary>
    internal sealed class OL
    {
        internal static System.Windows.Forms.TextBox A()
        {
            return new System.Windows.Forms.TextBox();
        }
    }
}
