/*
 * Finds the first position of a character in a string, or -1.
 */
namespace A
{
    /// <summary>
    /// Proxy: string.IndexOf(char).
    /// </summary>
    internal sealed class UUB
    {
        internal static int A(string text, char value)
        {
            return text.IndexOf(value);
        }
    }
}
