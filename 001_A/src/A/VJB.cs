/*
 * Sets how a button draws its border and face: flat, popup, standard or system.
 */
namespace A
{
    /// <summary>
    /// Proxy: ButtonBase.FlatStyle {set}.
    /// </summary>
    internal sealed class VJB
    {
        internal static void A(System.Windows.Forms.ButtonBase button, System.Windows.Forms.FlatStyle style)
        {
            button.FlatStyle = style;
        }
    }
}
