/*
 * Sets a picture box's TabStop, which decides whether the Tab key can focus it.
 */
namespace A
{
    /// <summary>
    /// Proxy: PictureBox.TabStop {set}.
    /// </summary>
    internal sealed class BN
    {
        internal static void A(System.Windows.Forms.PictureBox pictureBox, bool value)
        {
            pictureBox.TabStop = value;
        }
    }
}
