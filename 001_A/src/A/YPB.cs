namespace A
{
    /// <summary>
    /// Proxy: Timer.Interval {set}.
    /// </summary>
    internal sealed class YPB
    {
        internal static void A(System.Windows.Forms.Timer timer, int interval)
        {
            timer.Interval = interval;
        }
    }
}
