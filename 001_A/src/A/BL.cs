/*
 * Sets which button a form treats as its Cancel button, pressed by the Escape key.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.CancelButton {set}.
    /// </summary>
    internal sealed class BL
    {
        internal static void A(System.Windows.Forms.Form form, System.Windows.Forms.IButtonControl button)
        {
            form.CancelButton = button;
        }
    }
}
