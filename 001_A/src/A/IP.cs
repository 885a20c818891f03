/*
 * Sets the space kept around a control, which layout panels such as FlowLayoutPanel honour.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Margin {set}.
    /// </summary>
    internal sealed class IP
    {
        internal static void B(System.Windows.Forms.Control control, System.Windows.Forms.Padding margin)
        {
            control.Margin = margin;
        }
    }
}
