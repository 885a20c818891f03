namespace A
{
    /// <summary>
    /// Proxy: Form.MinimizeBox {set}.
    /// </summary>
    internal sealed class VK
    {
        internal static void A(System.Windows.Forms.Form form, bool value)
        {
            form.MinimizeBox = value;
        }
    }
}
