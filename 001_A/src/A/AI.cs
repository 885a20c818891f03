/*
 * Exposes an exception's Message through a static method and keeps one shared AI instance.
 */
namespace A
{
    internal sealed class AI
    {
        protected internal static readonly AI asa = new AI();

        /// <summary>
        /// Proxy: Exception.Message.
        /// </summary>
        internal static string A(System.Exception ex)
        {
            // A null exception throws NullReferenceException.
            return ex.Message;
        }
    }
}
