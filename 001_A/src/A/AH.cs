/*
 * Holds a single shared AH instance in a static readonly field.
 */
namespace A
{
    internal sealed class AH
    {
        internal static readonly AH ary = new AH();
    }
}
