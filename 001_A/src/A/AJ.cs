/*
 * Holds a single shared AJ instance in a static readonly field.
 */
namespace A
{
    internal sealed class AJ
    {
        protected internal static readonly AJ asc = new AJ();
    }
}
