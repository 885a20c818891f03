/*
 * Adds a control to a control collection, making it a child of that collection's owner.
 */
namespace A
{
    /// <summary>
    /// Proxy: ControlCollection.Add.
    /// </summary>
    internal sealed class YK
    {
        internal static void A(System.Windows.Forms.Control.ControlCollection controls, System.Windows.Forms.Control control)
        {
            controls.Add(control);
        }
    }
}
