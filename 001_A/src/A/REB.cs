namespace A
{
    /// <summary>
    /// Proxy: Control.Visible {set}.
    /// </summary>
    internal sealed class REB
    {
        internal static void A(System.Windows.Forms.Control control, bool value)
        {
            control.Visible = value;
        }
    }
}
