/*
 * Sets whether a button paints its background with the visual style's colors when one is active.
 */
namespace A
{
    /// <summary>
    /// Proxy: ButtonBase.UseVisualStyleBackColor {set}.
    /// </summary>
    internal sealed class FL
    {
        internal static void A(System.Windows.Forms.ButtonBase button, bool value)
        {
            button.UseVisualStyleBackColor = value;
        }
    }
}
