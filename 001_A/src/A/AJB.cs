/*
 * Holds a single shared AJB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AJB
    {
        protected internal static readonly AJB asd = new AJB();
    }
}
