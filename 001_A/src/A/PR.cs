namespace A
{
    /// <summary>
    /// Proxy: Form.ShowInTaskbar {set}.
    /// </summary>
    internal sealed class PR
    {
        internal static void A(System.Windows.Forms.Form form, bool value)
        {
            form.ShowInTaskbar = value;
        }
    }
}
