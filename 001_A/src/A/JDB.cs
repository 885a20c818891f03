/*
 * Sets where a label's text sits inside its bounds, for example MiddleCenter or TopLeft.
 */
namespace A
{
    /// <summary>
    /// Proxy: Label.TextAlign {set}.
    /// </summary>
    internal sealed class JDB
    {
        internal static void A(System.Windows.Forms.Label label, System.Drawing.ContentAlignment alignment)
        {
            label.TextAlign = alignment;
        }
    }
}
