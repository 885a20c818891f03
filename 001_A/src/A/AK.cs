/*
 * Holds a single shared AK instance in a static readonly field.
 */
namespace A
{
    internal sealed class AK
    {
        protected internal static readonly AK ase = new AK();
    }
}
