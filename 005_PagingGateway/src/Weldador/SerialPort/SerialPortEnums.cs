namespace Weldador.SerialPort
{
  //Handshake must not be obfuscated because it is used by the Hardware.
  [System.Reflection.Obfuscation(Exclude = true)]
  public enum Handshake
  {
    /// <summary>
    /// Numbers are passed unchanged to the port driver and must stay fixed.
    /// </summary>
    None = 0, 
    XOnXOff = 1, 
    RequestToSend = 2,
    RequestToSendXOnXOff = 3
  }

  //DtrControl must not be obfuscated because it is used by the Hardware.
  [System.Reflection.Obfuscation(Exclude = true)]
  public enum DtrControl
  {
    /// <summary>
    /// Numbers match the driver setting for the DTR line and must stay fixed.
    /// </summary>
    Disable = 0, 
    Enable = 1, 
    Handshake = 2
  }

  //RtsControl must not be obfuscated because it is used by the Hardware.
  [System.Reflection.Obfuscation(Exclude = true)]
  public enum RtsControl
  {
    /// <summary>
    /// Toggle raises RTS only while sending.
    /// </summary>
    Disable = 0, 
    Enable = 1, 
    Handshake = 2, 
    Toggle = 3
  }
}
