namespace A
{
    /// <summary>
    /// Proxy: Control.Margin {set} (form).
    /// </summary>
    internal sealed class RX
    {
        internal static void A(System.Windows.Forms.Form form, System.Windows.Forms.Padding margin)
        {
            form.Margin = margin;
        }
    }
}
