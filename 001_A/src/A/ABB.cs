/*
 * Holds a single shared ABB instance in a static readonly field.
 */
namespace A
{
    internal sealed class ABB
    {
        internal static readonly ABB ars = new ABB();
    }
}
