/*
 * Sets a combo box's style: editable text, a drop-down list only, or an always-open list.
 */
namespace A
{
    /// <summary>
    /// Proxy: ComboBox.DropDownStyle {set}.
    /// </summary>
    internal sealed class GKB
    {
        internal static void A(System.Windows.Forms.ComboBox comboBox, System.Windows.Forms.ComboBoxStyle style)
        {
            comboBox.DropDownStyle = style;
        }
    }
}
