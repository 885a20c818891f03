/*
 * Sets how a container control scales itself, such as by font or by screen resolution.
 */
namespace A
{
    /// <summary>
    /// Proxy: ContainerControl.AutoScaleMode {set}.
    /// </summary>
    internal sealed class CL
    {
        internal static void A(System.Windows.Forms.ContainerControl control, System.Windows.Forms.AutoScaleMode mode)
        {
            control.AutoScaleMode = mode;
        }
    }
}
