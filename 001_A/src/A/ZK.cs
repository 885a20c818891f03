/*
 * Returns the child-control collection of a form or of any control; the caller can add controls to
 * it or remove them.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Controls {get}.
    /// </summary>
    internal sealed class ZK
    {
        internal static System.Windows.Forms.Control.ControlCollection A(System.Windows.Forms.Form form)
        {
            return form.Controls;
        }

        internal static System.Windows.Forms.Control.ControlCollection B(System.Windows.Forms.Control control)
        {
            return control.Controls;
        }
    }
}
