/*
 * Tells an object that a batch of initialization starts, deferring its setup until EndInit.
 */
namespace A
{
    /// <summary>
    /// Proxy: ISupportInitialize.BeginInit.
    /// </summary>
    internal sealed class GN
    {
        internal static void A(System.ComponentModel.ISupportInitialize item)
        {
            item.BeginInit();
        }
    }
}
