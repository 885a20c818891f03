/*
 * Tells a plug-in thread to stop the item with the given id.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.Stop.
    /// </summary>
    internal sealed class CAB
    {
        internal static void A(IPluginThread plugin, string id)
        {
            plugin.Stop(id);
        }
    }
}
