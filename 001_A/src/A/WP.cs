namespace A
{
    /// <summary>
    /// Proxy: Control.Font {set}.
    /// </summary>
    internal sealed class WP
    {
        internal static void A(System.Windows.Forms.Control control, System.Drawing.Font font)
        {
            control.Font = font;
        }
    }
}
