/*
 * Holds a single shared AFB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AFB
    {
        protected internal static readonly AFB arw = new AFB();
    }
}
