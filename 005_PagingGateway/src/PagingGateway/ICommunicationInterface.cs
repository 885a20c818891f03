namespace PagingGateway
{
  /// <summary>
  /// Line-based access to a serial or modem connection used by the protocol classes.
  /// </summary>
  public interface ICommunicationInterface
  {
    /// <summary>
    /// Send a line to the modem.
    /// </summary>
    /// <param name="communicationString"></param>
    void SendComm(string communicationString);

    /// <summary>
    /// Receive a line from the modem.
    /// Lines are separated by a "\r\n".
    /// </summary>
    /// <returns></returns>
    string ReceiveCommLine();

    /// <summary>
    /// Receive a line from the modem.
    /// Parameter is the line terminator.
    /// </summary>
    /// <returns></returns>
    string ReceiveCommLine(string terminator);
  }
}
