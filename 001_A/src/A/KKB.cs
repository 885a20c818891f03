/*
 * Returns a new string with value inserted at index; the original string is unchanged.
 */
namespace A
{
    /// <summary>
    /// Proxy: string.Insert.
    /// </summary>
    internal sealed class KKB
    {
        internal static string A(string text, int index, string value)
        {
            return text.Insert(index, value);
        }
    }
}
