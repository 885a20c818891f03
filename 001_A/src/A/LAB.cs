/*
 * Returns the list PeekTestMessageList gives for the maxMessages count, with no check or change on
 * the way.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginThread.PeekTestMessageList.
    /// </summary>
    internal sealed class LAB
    {
        internal static System.Collections.ArrayList A(IPluginThread plugin, int maxMessages)
        {
            return plugin.PeekTestMessageList(maxMessages);
        }
    }
}
