/*
 * Joins two strings; a null argument counts as an empty string.
 */
namespace A
{
    /// <summary>
    /// Proxy: string.Concat.
    /// </summary>
    internal sealed class UG
    {
        internal static string A(string a, string b)
        {
            return string.Concat(a, b);
        }
    }
}
