/*
 * Holds a single shared AHB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AHB
    {
        protected internal static readonly AHB arz = new AHB();
    }
}
