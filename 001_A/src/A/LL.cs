namespace A
{
    /// <summary>
    /// Proxy: Control.AutoSize {set}.
    /// </summary>
    internal sealed class LL
    {
        internal static void A(System.Windows.Forms.Control control, bool value)
        {
            control.AutoSize = value;
        }
    }
}
