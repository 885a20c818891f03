/*
 * Sets the result a button gives; clicking it then sets that result on its modal form.
 */
namespace A
{
    /// <summary>
    /// Proxy: Button.DialogResult {set}.
    /// </summary>
    internal sealed class JL
    {
        internal static void A(System.Windows.Forms.Button button, System.Windows.Forms.DialogResult result)
        {
            button.DialogResult = result;
        }
    }
}
