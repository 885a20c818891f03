namespace A
{
    /// <summary>
    /// Proxy: Form.MaximizeBox {set}.
    /// </summary>
    internal sealed class WK
    {
        internal static void A(System.Windows.Forms.Form form, bool value)
        {
            form.MaximizeBox = value;
        }
    }
}
