/*
 * Decodes count bytes, starting at index in the array, into a string with the given encoding.
 */
namespace A
{
    /// <summary>
    /// Proxy: Encoding.GetString.
    /// </summary>
    internal sealed class MVB
    {
        internal static string A(System.Text.Encoding encoding, byte[] bytes, int index, int count)
        {
            return encoding.GetString(bytes, index, count);
        }
    }
}
