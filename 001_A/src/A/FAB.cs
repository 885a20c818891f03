/*
 * Hands a list of messages to a plug-in thread for the item with the given id.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.PostMessageList.
    /// </summary>
    internal sealed class FAB
    {
        internal static void A(IPluginThread plugin, string id, System.Collections.ArrayList messageList)
        {
            plugin.PostMessageList(id, messageList);
        }
    }
}
