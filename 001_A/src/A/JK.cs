/*
 * Gives the control input focus and returns true only if it took it.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Focus.
    /// </summary>
    internal sealed class JK
    {
        internal static bool A(System.Windows.Forms.Control control)
        {
            return control.Focus();
        }
    }
}
