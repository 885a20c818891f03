/*
 * Hands a Hashtable message to a plug-in's user interface through PostMessageToUserInterface and
 * returns nothing.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.PostMessageToUserInterface.
    /// </summary>
    internal sealed class SAB
    {
        internal static void A(IPluginUserInterface plugin, System.Collections.Hashtable message)
        {
            plugin.PostMessageToUserInterface(message);
        }
    }
}
