namespace A
{
    /// <summary>
    /// Proxy: new StreamWriter(string, bool, Encoding).
    /// </summary>
    internal sealed class UM
    {
        internal static System.IO.StreamWriter A(string path, bool append, System.Text.Encoding encoding)
        {
            return new System.IO.StreamWriter(path, append, encoding);
        }
    }
}
