namespace A
{
    /// <summary>
    /// Proxy: new PictureBox().
    /// </summary>
    internal sealed class IN
    {
        internal static System.Windows.Forms.PictureBox A()
        {
            return new System.Windows.Forms.PictureBox();
        }
    }
}
