/*
 * Forces layout to run now on a form (A) or on any control (B); A and B differ only in the type
 * they accept.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.PerformLayout.
    /// </summary>
    internal sealed class OK
    {
        internal static void A(System.Windows.Forms.Form form)
        {
            form.PerformLayout();
        }

        internal static void B(System.Windows.Forms.Control control)
        {
            control.PerformLayout();
        }
    }
}
