/*
 * Shows a form modally over the given owner window and returns the dialog result it closed with.
 */
namespace A
{
    /// <summary>
    /// Proxy: Form.ShowDialog(IWin32Window).
    /// </summary>
    internal sealed class SM
    {
        internal static System.Windows.Forms.DialogResult A(System.Windows.Forms.Form form, System.Windows.Forms.IWin32Window owner)
        {
            return form.ShowDialog(owner);
        }
    }
}
