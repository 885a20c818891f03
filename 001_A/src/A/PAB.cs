/*
 * Writes a configuration string into a plug-in's user interface through its Configuration setter;
 * OAB reads it back.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.Configuration {set}.
    /// </summary>
    internal sealed class PAB
    {
        internal static void A(IPluginUserInterface plugin, string configuration)
        {
            plugin.Configuration = configuration;
        }
    }
}
