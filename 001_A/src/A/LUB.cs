/*
 * Sets how the control's background image is placed: none, tiled, centered, stretched or zoomed.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.BackgroundImageLayout {set}.
    /// </summary>
    internal sealed class LUB
    {
        internal static void A(System.Windows.Forms.Control control, System.Windows.Forms.ImageLayout layout)
        {
            control.BackgroundImageLayout = layout;
        }
    }
}
