namespace A
{
    /// <summary>
    /// Proxy: GroupBox.TabStop {set}.
    /// </summary>
    internal sealed class CDB
    {
        internal static void A(System.Windows.Forms.GroupBox groupBox, bool value)
        {
            groupBox.TabStop = value;
        }
    }
}
