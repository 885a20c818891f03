/*
 * Holds a single shared AEB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AEB
    {
        protected internal static readonly AEB arv = new AEB();
    }
}
