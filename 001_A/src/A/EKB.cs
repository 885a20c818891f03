/*
 * Attaches a handler that runs whenever the combo box's selected index changes.
 */
namespace A
{
    /// <summary>
    /// Proxy: ComboBox.SelectedIndexChanged +=.
    /// </summary>
    internal sealed class EKB
    {
        internal static void A(System.Windows.Forms.ComboBox comboBox, System.EventHandler handler)
        {
            comboBox.SelectedIndexChanged += handler;
        }
    }
}
