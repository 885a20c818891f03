namespace A
{
    /// <summary>
    /// Proxy: Control.Text {get}.
    /// </summary>
    internal sealed class HK
    {
        internal static string A(System.Windows.Forms.Control control)
        {
            return control.Text;
        }
    }
}
