/*
 * Returns the assembly that contains this code, as Assembly.GetExecutingAssembly gives it.
 */
namespace A
{
    /// <summary>
    /// Proxy: Assembly.GetExecutingAssembly.
    /// </summary>
    internal sealed class CV
    {
        internal static System.Reflection.Assembly A()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }
    }
}
