/*
 * Adds an item to a combo box's item collection and returns the new item's index.
 */
namespace A
{
    /// <summary>
    /// Proxy: ComboBox.ObjectCollection.Add.
    /// </summary>
    internal sealed class CGB
    {
        internal static int A(System.Windows.Forms.ComboBox.ObjectCollection items, object item)
        {
            return items.Add(item);
        }
    }
}
