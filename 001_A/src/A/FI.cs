/*
 * Disposes a component container; for the standard Container this also disposes the components
 * added to it.
 */
namespace A
{
    /// <summary>
    /// Proxy: IContainer.Dispose.
    /// </summary>
    internal sealed class FI
    {
        internal static void A(System.ComponentModel.IContainer container)
        {
            container.Dispose();
        }
    }
}
