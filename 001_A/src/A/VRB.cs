/*
 * Returns the command-line arguments that a second start of a single-instance application passed
 * to the running one.
 */
namespace A
{
    /// <summary>
    /// Proxy: StartupNextInstanceEventArgs.CommandLine.
    /// </summary>
    internal sealed class VRB
    {
        internal static System.Collections.ObjectModel.ReadOnlyCollection<string> A(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
        {
            return e.CommandLine;
        }
    }
}
