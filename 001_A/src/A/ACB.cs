namespace A
{
    /// <summary>
    /// Holds a single shared instance, created when the type first initialises.
    /// </summary>
    internal sealed class ACB
    {
        protected internal static readonly ACB art = new ACB();
    }
}
