/*
 * Returns the default font the system reports for user interface text.
 */
namespace A
{
    /// <summary>
    /// Proxy: SystemFonts.DefaultFont.
    /// </summary>
    internal sealed class LKB
    {
        internal static System.Drawing.Font A()
        {
            return System.Drawing.SystemFonts.DefaultFont;
        }
    }
}
