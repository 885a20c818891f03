/*
 * Reads the Manifest string from a plug-in's user interface and returns it as given.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.Manifest.
    /// </summary>
    internal sealed class NBB
    {
        internal static string A(IPluginUserInterface plugin)
        {
            return plugin.Manifest;
        }
    }
}
