/*
 * Suspends layout on a form (A) or on any control (B) until ResumeLayout; the two differ only in
 * the type they take.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.SuspendLayout.
    /// </summary>
    internal sealed class ML
    {
        internal static void A(System.Windows.Forms.Form form)
        {
            form.SuspendLayout();
        }

        internal static void B(System.Windows.Forms.Control control)
        {
            control.SuspendLayout();
        }
    }
}
