/*
 * Turns the system's password masking on or off for a text box's characters.
 */
namespace A
{
    /// <summary>
    /// Proxy: TextBox.UseSystemPasswordChar {set}.
    /// </summary>
    internal sealed class UEB
    {
        internal static void A(System.Windows.Forms.TextBox textBox, bool value)
        {
            textBox.UseSystemPasswordChar = value;
        }
    }
}
