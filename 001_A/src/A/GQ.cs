namespace A
{
    /// <summary>
    /// Proxy: new Container().
    /// </summary>
    internal sealed class GQ
    {
        internal static System.ComponentModel.IContainer A()
        {
            return new System.ComponentModel.Container();
        }
    }
}
