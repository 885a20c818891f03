/*
 * Returns the object that holds a button's flat-style colours and border size, for changing them.
 */
namespace A
{
    /// <summary>
    /// Proxy: ButtonBase.FlatAppearance {get}.
    /// </summary>
    internal sealed class YJB
    {
        internal static System.Windows.Forms.FlatButtonAppearance A(System.Windows.Forms.ButtonBase button)
        {
            return button.FlatAppearance;
        }
    }
}
