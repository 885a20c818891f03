/*
 * Shows a modal message box with the text, caption, buttons and icon, and returns the button
 * pressed as a DialogResult.
 */
namespace A
{
    /// <summary>
    /// Proxy: MessageBox.Show.
    /// </summary>
    internal sealed class MK
    {
        internal static System.Windows.Forms.DialogResult A(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
