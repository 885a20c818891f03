/*
 * Sets where a button's text sits relative to its image, for example image before text.
 */
namespace A
{
    /// <summary>
    /// Proxy: ButtonBase.TextImageRelation {set}.
    /// </summary>
    internal sealed class KUB
    {
        internal static void A(System.Windows.Forms.ButtonBase button, System.Windows.Forms.TextImageRelation relation)
        {
            button.TextImageRelation = relation;
        }
    }
}
