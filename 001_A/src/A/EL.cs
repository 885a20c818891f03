/*
 * Sets which button a form presses when the user hits Enter.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.AcceptButton {set}.
    /// </summary>
    internal sealed class EL
    {
        internal static void A(System.Windows.Forms.Form form, System.Windows.Forms.IButtonControl button)
        {
            form.AcceptButton = button;
        }
    }
}
