/*
 * Reads a plug-in interface's SetupWizardPages control and returns it to the caller unchanged.
 */
using WeldadorMessageServer;
namespace A
{
    /// <summary>
    /// Proxy: IPluginUserInterface.SetupWizardPages.
    /// </summary>
    internal sealed class RAB
    {
        internal static System.Windows.Forms.UserControl A(IPluginUserInterface plugin)
        {
            return plugin.SetupWizardPages;
        }
    }
}
