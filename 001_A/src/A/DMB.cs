namespace A
{
    /// <summary>
    /// Proxy: Timer.Enabled {set}.
    /// </summary>
    internal sealed class DMB
    {
        internal static void A(System.Windows.Forms.Timer timer, bool value)
        {
            timer.Enabled = value;
        }
    }
}
