/*
 * Returns the exception's full text: type, message, inner exceptions and stack trace.
 */
namespace A
{
    /// <summary>
    /// Proxy: Exception.ToString.
    /// </summary>
    internal sealed class OG
    {
        internal static string A(System.Exception ex)
        {
            return ex.ToString();
        }
    }
}
