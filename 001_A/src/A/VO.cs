/*
 * Reads SelectionStart of any TextBoxBase through a static call.
 */
namespace A
{
    /// <summary>
    /// Proxy: TextBoxBase.SelectionStart {get}.
    /// </summary>
    internal sealed class VO
    {
        internal static int A(System.Windows.Forms.TextBoxBase textBox)
        {
            // A zero-based character index into the box's text.
            return textBox.SelectionStart;
        }
    }
}
