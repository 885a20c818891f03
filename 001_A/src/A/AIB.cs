/*
 * Holds a single shared AIB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AIB
    {
        internal static readonly AIB asb = new AIB();
    }
}
