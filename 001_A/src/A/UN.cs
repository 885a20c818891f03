/*
 * Selects a run of characters in a text box, from start for the given length.
 */
namespace A
{
    /// <summary>
    /// Proxy: TextBoxBase.Select.
    /// </summary>
    internal sealed class UN
    {
        internal static void A(System.Windows.Forms.TextBoxBase textBox, int start, int length)
        {
            textBox.Select(start, length);
        }
    }
}
