/*
 * Two static forwarders resume layout on a form or on any control; passing true makes the pending
 * layout run at once.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.ResumeLayout(bool).
    /// </summary>
    internal sealed class PK
    {
        internal static void A(System.Windows.Forms.Form form, bool performLayout)
        {
            form.ResumeLayout(performLayout);
        }

        internal static void B(System.Windows.Forms.Control control, bool performLayout)
        {
            control.ResumeLayout(performLayout);
        }
    }
}
