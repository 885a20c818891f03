/*
 * Parses text to a long under the given number styles; bad text or overflow throws.
 */
namespace A
{
    /// <summary>
    /// Proxy: long.Parse(string, NumberStyles).
    /// </summary>
    internal sealed class YUB
    {
        internal static long A(string text, System.Globalization.NumberStyles style)
        {
            return long.Parse(text, style);
        }
    }
}
