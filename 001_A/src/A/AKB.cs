/*
 * Holds a single shared AKB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AKB
    {
        protected internal static readonly AKB asf = new AKB();
    }
}
