namespace A
{
    /// <summary>
    /// Proxy: new Font(string, float, FontStyle, GraphicsUnit, byte).
    /// </summary>
    internal sealed class XP
    {
        internal static System.Drawing.Font A(string familyName, float emSize, System.Drawing.FontStyle style, System.Drawing.GraphicsUnit unit, byte charSet)
        {
            return new System.Drawing.Font(familyName, emSize, style, unit, charSet);
        }
    }
}
