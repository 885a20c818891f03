/*
 * Tells a component that batch initialization is over, so it applies the values set.
 */
namespace A
{
    /// <summary>
    /// Proxy: ISupportInitialize.EndInit.
    /// </summary>
    internal sealed class XM
    {
        internal static void A(System.ComponentModel.ISupportInitialize item)
        {
            item.EndInit();
        }
    }
}
