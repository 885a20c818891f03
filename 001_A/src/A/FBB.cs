/*
 * Assigns the plug-in host to a plug-in's user interface through its PluginHost property.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.PluginHost {set}.
    /// </summary>
    internal sealed class FBB
    {
        internal static void A(IPluginUserInterface plugin, IPluginHost host)
        {
            plugin.PluginHost = host;
        }
    }
}
