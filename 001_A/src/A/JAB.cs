/*
 * Tells a plug-in thread to unload its test through UnloadTest, nothing more.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.UnloadTest.
    /// </summary>
    internal sealed class JAB
    {
        internal static void A(IPluginThread plugin)
        {
            plugin.UnloadTest();
        }
    }
}
