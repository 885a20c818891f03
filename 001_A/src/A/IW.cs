/*
 * Returns the first index of value in text, or -1 when absent.
 */
namespace A
{
    /// <summary>
    /// Proxy: string.IndexOf(string).
    /// </summary>
    internal sealed class IW
    {
        internal static int A(string text, string value)
        {
            return text.IndexOf(value);
        }
    }
}
