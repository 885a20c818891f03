/*
 * Returns the system colour for window backgrounds, which follows the current desktop theme.
 */
namespace A
{
    /// <summary>
    /// Proxy: SystemColors.Window.
    /// </summary>
    internal sealed class IKB
    {
        internal static System.Drawing.Color A()
        {
            return System.Drawing.SystemColors.Window;
        }
    }
}
