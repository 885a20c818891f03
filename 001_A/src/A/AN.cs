/*
 * Returns the current system Control color through one static call with no arguments.
 */
namespace A
{
    /// <summary>
    /// Proxy: SystemColors.Control.
    /// </summary>
    internal sealed class AN
    {
        internal static System.Drawing.Color A()
        {
            return System.Drawing.SystemColors.Control;
        }
    }
}
