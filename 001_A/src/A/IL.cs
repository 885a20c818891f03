/*
 * Moves a control by setting its top-left corner, in the parent's client coordinates.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Location {set}.
    /// </summary>
    internal sealed class IL
    {
        internal static void A(System.Windows.Forms.Control control, System.Drawing.Point location)
        {
            control.Location = location;
        }
    }
}
