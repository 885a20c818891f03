/*
 * Sets a form's client area size through a static method and keeps one shared AL instance; QF uses
 * it to size its dialog.
 */
using System.Drawing.Printing;
using System.Windows.Forms;

namespace A
{
    internal sealed class AL
    {
        internal static readonly AL asg = new AL();

        /// <summary>
        /// Proxy: Form.ClientSize {set}.
        /// </summary>
        internal static void A(System.Windows.Forms.Form form, System.Drawing.Size size)
        {
            // A null form throws NullReferenceException.
            form.ClientSize = size;
        }
    }
}
