namespace A
{
    /// <summary>
    /// Proxy: Control.Text {set}.
    /// </summary>
    internal sealed class IK
    {
        internal static void A(System.Windows.Forms.Control control, string text)
        {
            control.Text = text;
        }
    }
}
