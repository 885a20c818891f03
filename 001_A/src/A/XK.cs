/*
 * Sets a form's border style, which decides whether the user can resize the form.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.FormBorderStyle {set}.
    /// </summary>
    internal sealed class XK
    {
        internal static void A(System.Windows.Forms.Form form, System.Windows.Forms.FormBorderStyle style)
        {
            form.FormBorderStyle = style;
        }
    }
}
