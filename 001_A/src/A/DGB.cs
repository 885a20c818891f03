/*
 * Returns a combo box's live item collection, so changes to it show in the list.
 */
namespace A
{
    /// <summary>
    /// Proxy: ComboBox.Items.
    /// </summary>
    internal sealed class DGB
    {
        internal static System.Windows.Forms.ComboBox.ObjectCollection A(System.Windows.Forms.ComboBox comboBox)
        {
            return comboBox.Items;
        }
    }
}
