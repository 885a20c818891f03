/*
 * Holds a single shared ADB instance in a static readonly field.
 */
namespace A
{
    internal sealed class ADB
    {
        protected internal static readonly ADB aru = new ADB();
    }
}
