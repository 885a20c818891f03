/*
 * Asks a plug-in thread for the status table of the item with the given id.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.GetStatus.
    /// </summary>
    internal sealed class BAB
    {
        internal static System.Collections.Hashtable A(IPluginThread plugin, string id)
        {
            return plugin.GetStatus(id);
        }
    }
}
