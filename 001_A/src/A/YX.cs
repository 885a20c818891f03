/*
 * Returns the transparent colour, for backgrounds that let the parent show through.
 */
namespace A
{
    /// <summary>
    /// Proxy: Color.Transparent.
    /// </summary>
    internal sealed class YX
    {
        internal static System.Drawing.Color A()
        {
            return System.Drawing.Color.Transparent;
        }
    }
}
