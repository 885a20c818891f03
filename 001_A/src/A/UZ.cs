/*
 * Starts a plug-in thread under an identifier, passing its configuration as a Hashtable.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.Start.
    /// </summary>
    internal sealed class UZ
    {
        internal static void A(IPluginThread plugin, string id, System.Collections.Hashtable configuration)
        {
            plugin.Start(id, configuration);
        }
    }
}
