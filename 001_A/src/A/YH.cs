/*
 * Formats one argument into a composite format string such as "{0}".
 */
namespace A
{
    /// <summary>
    /// Proxy: string.Format.
    /// </summary>
    internal sealed class YH
    {
        internal static string A(string format, object arg)
        {
            return string.Format(format, arg);
        }
    }
}
