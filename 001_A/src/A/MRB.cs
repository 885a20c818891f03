/*
 * Sets the application-wide text rendering default, which WinForms allows only before the first
 * window is created.
 */
namespace A
{
    /// <summary>
    /// Proxy: Application.SetCompatibleTextRenderingDefault.
    /// </summary>
    internal sealed class MRB
    {
        internal static void A(bool value)
        {
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(value);
        }
    }
}
