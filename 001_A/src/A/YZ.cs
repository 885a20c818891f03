/*
 * Calls PeekMessageList on a plug-in thread with an identifier and a message limit and returns its
 * ArrayList.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.PeekMessageList.
    /// </summary>
    internal sealed class YZ
    {
        internal static System.Collections.ArrayList A(IPluginThread plugin, string id, int maxMessages)
        {
            return plugin.PeekMessageList(id, maxMessages);
        }
    }
}
