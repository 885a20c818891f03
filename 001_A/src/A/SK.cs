/*
 * Sets where a form first appears, which counts only before the form is shown.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.StartPosition {set}.
    /// </summary>
    internal sealed class SK
    {
        internal static void A(System.Windows.Forms.Form form, System.Windows.Forms.FormStartPosition position)
        {
            form.StartPosition = position;
        }
    }
}
