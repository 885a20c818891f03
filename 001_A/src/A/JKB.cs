/*
 * Removes every item from a combo box's item collection, leaving it empty.
 */
namespace A
{
    /// <summary>
    /// Proxy: ComboBox.ObjectCollection.Clear.
    /// </summary>
    internal sealed class JKB
    {
        internal static void A(System.Windows.Forms.ComboBox.ObjectCollection items)
        {
            items.Clear();
        }
    }
}
