/*
 * Decodes a Base64 string into bytes; malformed input throws a FormatException.
 */
namespace A
{
    /// <summary>
    /// Proxy: Convert.FromBase64String.
    /// </summary>
    internal sealed class NVB
    {
        internal static byte[] A(string value)
        {
            return System.Convert.FromBase64String(value);
        }
    }
}
