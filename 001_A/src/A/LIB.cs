/*
 * Attaches the handler to the control's Enter event, raised when it becomes the active control.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Enter +=.
    /// </summary>
    internal sealed class LIB
    {
        internal static void A(System.Windows.Forms.Control control, System.EventHandler handler)
        {
            control.Enter += handler;
        }
    }
}
