/*
 * Turns formatting of displayed items on or off for a list control such as a combo box.
 */
namespace A
{
    /// <summary>
    /// Proxy: ListControl.FormattingEnabled {set}.
    /// </summary>
    internal sealed class DIB
    {
        internal static void A(System.Windows.Forms.ListControl control, bool value)
        {
            control.FormattingEnabled = value;
        }
    }
}
