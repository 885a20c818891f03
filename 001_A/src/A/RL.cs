/*
 * Shows a form modally without an owner and returns its closing dialog result.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.ShowDialog().
    /// </summary>
    internal sealed class RL
    {
        internal static System.Windows.Forms.DialogResult A(System.Windows.Forms.Form form)
        {
            return form.ShowDialog();
        }
    }
}
