/*
 * Returns the Manifest string a plug-in thread reports, passed through unchanged.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.Manifest.
    /// </summary>
    internal sealed class RBB
    {
        internal static string A(IPluginThread plugin)
        {
            return plugin.Manifest;
        }
    }
}
