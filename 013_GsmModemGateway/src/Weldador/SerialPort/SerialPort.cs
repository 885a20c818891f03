/*
 * Value sets for serial port settings, namely parity, stop bits and handshake, which
 * ModemCommunication parses from its connection string, along with DTR and RTS line control modes.
 */
using System.Reflection;

namespace Weldador.SerialPort
{
    #region Enumerations

    [Obfuscation(Exclude=true)] 
    public enum DtrControl { Disable, Enable, Handshake }
    [Obfuscation(Exclude=true)] 
    public enum RtsControl { Disable, Enable, Handshake, Toggle }
    [Obfuscation(Exclude=true)] 
    public enum StopBits : byte { One, OnePointFive, Two }
    [Obfuscation(Exclude=true)] 
    public enum Parity : byte { None, Odd, Even, Mark, Space }
    [Obfuscation(Exclude=true)] 
    public enum Handshake { None, XOnXOff, RequestToSend, RequestToSendXOnXOff }

    #endregion
}
