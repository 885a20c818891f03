/*
 * Declares a sealed class holding only a static readonly Instance field of its own type, which
 * nothing assigns, so it stays null.
 */
namespace MessageServerConsole
{
    using System.Drawing.Design;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Weldador.SerialPort;
    using Microsoft.VisualBasic.CompilerServices;

    internal sealed class Singleton254
    {
        protected internal static readonly Singleton254 Instance;
    }
}
