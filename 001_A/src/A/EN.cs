/*
 * Sets the image a picture box displays; null clears it.
 */
namespace A
{
    /// <summary>
    /// Proxy: PictureBox.Image {set}.
    /// </summary>
    internal sealed class EN
    {
        internal static void A(System.Windows.Forms.PictureBox pictureBox, System.Drawing.Image image)
        {
            pictureBox.Image = image;
        }
    }
}
