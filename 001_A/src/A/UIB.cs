/*
 * Runs a delegate with its arguments on the control's UI thread and waits for the value it
 * returns.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Invoke.
    /// </summary>
    internal sealed class UIB
    {
        internal static object B(System.Windows.Forms.Control control, System.Delegate method, object[] args)
        {
            return control.Invoke(method, args);
        }
    }
}
