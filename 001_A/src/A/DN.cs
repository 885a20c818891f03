/*
 * Sets how a picture box places or sizes its image, such as stretch, center or zoom.
 */
namespace A
{
    /// <summary>
    /// Proxy: PictureBox.SizeMode {set}.
    /// </summary>
    internal sealed class DN
    {
        internal static void A(System.Windows.Forms.PictureBox pictureBox, System.Windows.Forms.PictureBoxSizeMode mode)
        {
            pictureBox.SizeMode = mode;
        }
    }
}
