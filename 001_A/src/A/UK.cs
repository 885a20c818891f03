/*
 * Sets the Name property of a form or of any control; the name is not the text the user sees.
 */
namespace A
{
    /// <summary>
    /// Proxy: Control.Name {set}.
    /// </summary>
    internal sealed class UK
    {
        internal static void A(System.Windows.Forms.Form form, string name)
        {
            form.Name = name;
        }

        internal static void B(System.Windows.Forms.Control control, string name)
        {
            control.Name = name;
        }
    }
}
