using System.Drawing.Printing;
using System.Windows.Forms;

namespace A
{
    /// <summary>
    /// Holds a single shared instance, created when the type first initialises.
    /// </summary>
    internal sealed class AL
    {
        internal static readonly AL asg = new AL();
    }
}
