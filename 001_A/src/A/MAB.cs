/*
 * Asks a plug-in's user interface for the status panel of the given plug-in id and returns that
 * control.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.AddStatusPanel.
    /// </summary>
    internal sealed class MAB
    {
        internal static System.Windows.Forms.UserControl A(IPluginUserInterface plugin, string pluginId)
        {
            return plugin.AddStatusPanel(pluginId);
        }
    }
}
