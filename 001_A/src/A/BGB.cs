/*
 * Sets a combo box's selected index, which raises SelectedIndexChanged when the index changes.
 */
namespace A
{
    /// <summary>
    /// Proxy: ComboBox.SelectedIndex {set}.
    /// </summary>
    internal sealed class BGB
    {
        internal static void A(System.Windows.Forms.ComboBox comboBox, int index)
        {
            comboBox.SelectedIndex = index;
        }
    }
}
