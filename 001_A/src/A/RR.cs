/*
 * Sets Multiline on any TextBoxBase through a static call.
 */
namespace A
{
    /// <summary>
    /// Proxy: TextBoxBase.Multiline {set}.
    /// </summary>
    internal sealed class RR
    {
        internal static void A(System.Windows.Forms.TextBoxBase textBox, bool value)
        {
            // True lets the box hold several lines.
            textBox.Multiline = value;
        }
    }
}
