/*
 * Adds an event handler that the timer calls on each Tick while enabled.
 */
namespace A
{
    /// <summary>
    /// Proxy: Timer.Tick +=.
    /// </summary>
    internal sealed class XPB
    {
        internal static void A(System.Windows.Forms.Timer timer, System.EventHandler handler)
        {
            timer.Tick += handler;
        }
    }
}
