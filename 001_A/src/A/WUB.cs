/*
 * Reverses the order of all elements of an array in place.
 */
namespace A
{
    /// <summary>
    /// Proxy: Array.Reverse.
    /// </summary>
    internal sealed class WUB
    {
        internal static void A(System.Array array)
        {
            System.Array.Reverse(array);
        }
    }
}
