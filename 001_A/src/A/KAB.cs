/*
 * Starts a test on a plug-in thread, handing the command table to StartTest with no check.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.StartTest.
    /// </summary>
    internal sealed class KAB
    {
        internal static void A(IPluginThread plugin, System.Collections.Hashtable testCommand)
        {
            plugin.StartTest(testCommand);
        }
    }
}
