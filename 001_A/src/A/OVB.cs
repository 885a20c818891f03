/*
 * Returns the pooled instance of the string, adding it to the intern pool first when absent.
 */
namespace A
{
    /// <summary>
    /// Proxy: string.Intern.
    /// </summary>
    internal sealed class OVB
    {
        internal static string A(string value)
        {
            return string.Intern(value);
        }
    }
}
