namespace A
{
    /// <summary>
    /// Proxy: new ComboBox().
    /// </summary>
    internal sealed class FIB
    {
        internal static System.Windows.Forms.ComboBox A()
        {
            return new System.Windows.Forms.ComboBox();
        }
    }
}
