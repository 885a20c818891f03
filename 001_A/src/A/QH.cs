/*
 * Returns false, not an exception, for a missing file or empty path.
 */
namespace A
{
    /// <summary>
    /// Proxy: File.Exists.
    /// </summary>
    internal sealed class QH
    {
        internal static bool A(string path)
        {
            return System.IO.File.Exists(path);
        }
    }
}
