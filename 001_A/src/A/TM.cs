/*
 * Writes the text to the writer without adding a line break.
 */
namespace A
{
    /// <summary>
    /// Proxy: TextWriter.Write.
    /// </summary>
    internal sealed class TM
    {
        internal static void A(System.IO.TextWriter writer, string text)
        {
            writer.Write(text);
        }
    }
}
