/*
 * Docks a control to one edge of its parent, makes it fill the parent, or undocks it.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Dock {set}.
    /// </summary>
    internal sealed class YM
    {
        internal static void A(System.Windows.Forms.Control control, System.Windows.Forms.DockStyle dock)
        {
            control.Dock = dock;
        }
    }
}
