/*
 * Sets a form's DialogResult; on a form shown with ShowDialog, any value but None closes it.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.DialogResult {set}.
    /// </summary>
    internal sealed class KGB
    {
        internal static void A(System.Windows.Forms.Form form, System.Windows.Forms.DialogResult result)
        {
            form.DialogResult = result;
        }
    }
}
