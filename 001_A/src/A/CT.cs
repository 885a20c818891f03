/*
 * Sets the border style drawn around a panel: none, a single line or 3D.
 */
namespace A
{
    /// <summary>
    /// Proxy: Panel.BorderStyle {set}.
    /// </summary>
    internal sealed class CT
    {
        internal static void B(System.Windows.Forms.Panel panel, System.Windows.Forms.BorderStyle style)
        {
            panel.BorderStyle = style;
        }
    }
}
