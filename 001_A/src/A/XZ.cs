/*
 * Calls Unload on a plug-in thread with the given string identifier.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.Unload.
    /// </summary>
    internal sealed class XZ
    {
        internal static void A(IPluginThread plugin, string id)
        {
            plugin.Unload(id);
        }
    }
}
