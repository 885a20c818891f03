namespace A
{
    /// <summary>
    /// Proxy: new GroupBox().
    /// </summary>
    internal sealed class HDB
    {
        internal static System.Windows.Forms.GroupBox A()
        {
            return new System.Windows.Forms.GroupBox();
        }
    }
}
