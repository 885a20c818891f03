/*
 * Subscribes a handler to StartupNextInstance, which a single-instance application raises in the
 * running instance when the program is launched again, passing the new command line.
 */
namespace A
{
    /// <summary>
    /// Proxy: WindowsFormsApplicationBase.StartupNextInstance +=.
    /// </summary>
    internal sealed class ORB
    {
        internal static void A(Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase application, Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventHandler handler)
        {
            application.StartupNextInstance += handler;
        }
    }
}
