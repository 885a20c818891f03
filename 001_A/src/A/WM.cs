/*
 * Returns the form that holds the control, or null when it has none.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.FindForm.
    /// </summary>
    internal sealed class WM
    {
        internal static System.Windows.Forms.Form A(System.Windows.Forms.Control control)
        {
            return control.FindForm();
        }
    }
}
