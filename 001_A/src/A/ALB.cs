/*
 * Holds a single shared ALB instance in a static readonly field.
 */
namespace A
{
    internal sealed class ALB
    {
        protected internal static readonly ALB ash = new ALB();
    }
}
