/*
 * Starts the application with the command-line arguments; the call returns only when the
 * application ends.
 */
namespace A
{
    /// <summary>
    /// Proxy: WindowsFormsApplicationBase.Run.
    /// </summary>
    internal sealed class LRB
    {
        internal static void A(Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase application, string[] args)
        {
            application.Run(args);
        }
    }
}
