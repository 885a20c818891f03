/*
 * Holds a single shared AM instance in a static readonly field.
 */
using System.Windows.Forms;

namespace A
{
    internal sealed class AM
    {
        protected internal static readonly AM asi = new AM();
    }
}
