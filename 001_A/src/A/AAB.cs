/*
 * Holds a single shared AAB instance in a static readonly field.
 */
namespace A
{
    internal sealed class AAB
    {
        internal static readonly AAB arr = new AAB();
    }
}
