/*
 * Turns on visual styles for the application, which applies to controls drawn afterwards.
 */
namespace A
{
    /// <summary>
    /// Proxy: Application.EnableVisualStyles.
    /// </summary>
    internal sealed class NRB
    {
        internal static void A()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
        }
    }
}
