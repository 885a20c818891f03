/*
 * Sets a control's background colour; many controls reject Transparent and throw.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.BackColor {set}.
    /// </summary>
    internal sealed class ZM
    {
        internal static void A(System.Windows.Forms.Control control, System.Drawing.Color color)
        {
            control.BackColor = color;
        }
    }
}
