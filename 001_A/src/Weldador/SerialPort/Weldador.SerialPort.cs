/*
 * Enums for serial-port line settings; members without explicit values number from zero in
 * declaration order.
 */
namespace Weldador.SerialPort
{
    using System.Security.Permissions;

    public enum DtrControl
    {
        Disable,
        Enable,
        Handshake
    }

    public enum Handshake
    {
        None = 0,
        RequestToSend = 2,
        RequestToSendXOnXOff = 3,
        XOnXOff = 1
    }

    /// <summary>
    /// Backed by byte and listed out of numeric order: Odd is 1 and Even is 2.
    /// </summary>
    public enum Parity : byte
    {
        Even = 2,
        Mark = 3,
        None = 0,
        Odd = 1,
        Space = 4
    }

    public enum RtsControl
    {
        Disable,
        Enable,
        Handshake,
        Toggle
    }

    public enum StopBits : byte
    {
        One,
        OnePointFive,
        Two
    }
}
