/*
 * Creates a Windows Forms timer added to the container, so disposing the container disposes it.
 */
namespace A
{
    /// <summary>
    /// Proxy: new Timer(IContainer).
    /// </summary>
    internal sealed class RQB
    {
        internal static System.Windows.Forms.Timer A(System.ComponentModel.IContainer container)
        {
            return new System.Windows.Forms.Timer(container);
        }
    }
}
