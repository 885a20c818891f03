namespace Weldador.SerialPort
{
  //Parity must not be obfuscated because it is used by the Hardware.
  [System.Reflection.Obfuscation(Exclude = true)]
  public enum Parity : byte
  {
    /// <summary>
    /// Values are passed unchanged to the port driver, so they must not be renumbered.
    /// </summary>
    None = 0,
    Odd = 1,
    Even = 2,
    Mark = 3,
    Space = 4
  }

  //StopBits must not be obfuscated because it is used by the Hardware.
  [System.Reflection.Obfuscation(Exclude = true)]
  public enum StopBits : byte
  {
    /// <summary>
    /// Value 1 means one and a half stop bits, not one.
    /// </summary>
    One = 0,
    OnePointFive = 1,
    Two = 2
  }
}
