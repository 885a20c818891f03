/*
 * Sets which scroll bars a text box shows; they appear only when it is multiline.
 */
namespace A
{
    /// <summary>
    /// Proxy: TextBox.ScrollBars {set}.
    /// </summary>
    internal sealed class QR
    {
        internal static void A(System.Windows.Forms.TextBox textBox, System.Windows.Forms.ScrollBars scrollBars)
        {
            textBox.ScrollBars = scrollBars;
        }
    }
}
