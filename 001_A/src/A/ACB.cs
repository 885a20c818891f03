/*
 * Exposes a control's Name through a static method and keeps one shared ACB instance.
 */
namespace A
{
    internal sealed class ACB
    {
        protected internal static readonly ACB art = new ACB();

        /// <summary>
        /// Proxy: Control.Name {get}.
        /// </summary>
        internal static string A(System.Windows.Forms.Control control)
        {
            // A null control throws NullReferenceException here.
            return control.Name;
        }
    }
}
