/*
 * Copies the read-only string list into the array, starting at the given index of the array.
 */
namespace A
{
    /// <summary>
    /// Proxy: ReadOnlyCollection.CopyTo.
    /// </summary>
    internal sealed class URB
    {
        internal static void A(System.Collections.ObjectModel.ReadOnlyCollection<string> list, string[] array, int index)
        {
            list.CopyTo(array, index);
        }
    }
}
