/*
 * Sets the picture that a button or other ButtonBase control draws on its face.
 */
namespace A
{
    /// <summary>
    /// Proxy: ButtonBase.Image {set}.
    /// </summary>
    internal sealed class UJB
    {
        internal static void A(System.Windows.Forms.ButtonBase button, System.Drawing.Image image)
        {
            button.Image = image;
        }
    }
}
