/*
 * Holds a single shared AGB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AGB
    {
        protected internal static readonly AGB arx = new AGB();
    }
}
