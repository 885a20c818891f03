/*
 * Reads a plug-in interface's SetupDialogPages control and returns it to the caller unchanged.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.SetupDialogPages.
    /// </summary>
    internal sealed class QAB
    {
        internal static System.Windows.Forms.UserControl A(IPluginUserInterface plugin)
        {
            return plugin.SetupDialogPages;
        }
    }
}
