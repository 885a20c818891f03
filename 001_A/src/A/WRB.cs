/*
 * Returns how many strings the read-only collection holds, as an int.
 */
namespace A
{
    /// <summary>
    /// Proxy: ReadOnlyCollection.Count.
    /// </summary>
    internal sealed class WRB
    {
        internal static int A(System.Collections.ObjectModel.ReadOnlyCollection<string> list)
        {
            return list.Count;
        }
    }
}
