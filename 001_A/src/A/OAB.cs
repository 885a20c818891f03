/*
 * Reads the Configuration string of a plug-in's user interface; PAB writes the same property.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.Configuration {get}.
    /// </summary>
    internal sealed class OAB
    {
        internal static string A(IPluginUserInterface plugin)
        {
            return plugin.Configuration;
        }
    }
}
