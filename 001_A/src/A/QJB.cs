namespace A
{
    /// <summary>
    /// Proxy: ComboBox.SelectedIndex {get}.
    /// </summary>
    internal sealed class QJB
    {
        internal static int A(System.Windows.Forms.ComboBox comboBox)
        {
            return comboBox.SelectedIndex;
        }
    }
}
