/*
 * Sends a custom command code to a Windows service; services accept codes 128 to 255.
 */
namespace A
{
    /// <summary>
    /// Proxy: ServiceController.ExecuteCommand.
    /// </summary>
    internal sealed class TMB
    {
        internal static void A(System.ServiceProcess.ServiceController service, int command)
        {
            service.ExecuteCommand(command);
        }
    }
}
