/*
 * Sets the dimensions a container control was designed for, which auto-scaling compares with the
 * current ones.
 */
namespace A
{
    /// <summary>
    /// Proxy: ContainerControl.AutoScaleDimensions {set}.
    /// </summary>
    internal sealed class DL
    {
        internal static void A(System.Windows.Forms.ContainerControl control, System.Drawing.SizeF size)
        {
            control.AutoScaleDimensions = size;
        }
    }
}
