namespace A
{
    /// <summary>
    /// Proxy: Control.TabIndex {set}.
    /// </summary>
    internal sealed class GL
    {
        internal static void A(System.Windows.Forms.Control control, int index)
        {
            control.TabIndex = index;
        }
    }
}
