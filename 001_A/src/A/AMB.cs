/*
 * Holds a single shared AMB instance in a static readonly field.
 */
using System.Security.Cryptography.X509Certificates;

namespace A
{
    internal sealed class AMB
    {
        internal static readonly AMB asj = new AMB();
    }
}
