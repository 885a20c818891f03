/*
 * Sets the border width in pixels of a flat-style button; zero hides the border.
 */
namespace A
{
    /// <summary>
    /// Proxy: FlatButtonAppearance.BorderSize {set}.
    /// </summary>
    internal sealed class ZJB
    {
        internal static void A(System.Windows.Forms.FlatButtonAppearance appearance, int size)
        {
            appearance.BorderSize = size;
        }
    }
}
