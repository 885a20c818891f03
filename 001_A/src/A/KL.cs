/*
 * Attaches the handler to the control's Click event; each call adds it once more.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Click +=.
    /// </summary>
    internal sealed class KL
    {
        internal static void A(System.Windows.Forms.Control control, System.EventHandler handler)
        {
            control.Click += handler;
        }
    }
}
