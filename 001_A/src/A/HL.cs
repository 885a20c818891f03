namespace A
{
    /// <summary>
    /// Proxy: Control.Size {set}.
    /// </summary>
    internal sealed class HL
    {
        internal static void A(System.Windows.Forms.Control control, System.Drawing.Size size)
        {
            control.Size = size;
        }
    }
}
