/*
 * Sets a picture box's TabIndex, its place in the form's Tab key order.
 */
namespace A
{
    /// <summary>
    /// Proxy: PictureBox.TabIndex {set}.
    /// </summary>
    internal sealed class CN
    {
        internal static void A(System.Windows.Forms.PictureBox pictureBox, int index)
        {
            pictureBox.TabIndex = index;
        }
    }
}
