namespace A
{
    /// <summary>
    /// Proxy: Form.ShowIcon {set}.
    /// </summary>
    internal sealed class TK
    {
        internal static void A(System.Windows.Forms.Form form, bool value)
        {
            form.ShowIcon = value;
        }
    }
}
