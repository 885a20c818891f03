/*
 * Asks a plug-in's user interface to remove the status panel it keeps for the given plug-in id.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.RemoveStatusPanel.
    /// </summary>
    internal sealed class NAB
    {
        internal static void A(IPluginUserInterface plugin, string pluginId)
        {
            plugin.RemoveStatusPanel(pluginId);
        }
    }
}
