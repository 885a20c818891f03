namespace PagingGateway
{
  /// <summary>
  /// One paging line that takes a message, is driven by repeated StateMachine calls and hands back
  /// results, events and trace lines.
  /// </summary>
  public interface ILineInterface
  {
    /// <summary>
    /// Set the MessageOut
    /// </summary>
    Weldador.PluginThread.MessageOutInfo MessageOut
    {
      set;
    }

    /// <summary>
    /// Get the status text of the line.
    /// </summary>
    string StatusText
    {
      // Text describing the current line state for display.
      get;
    }

    /// <summary>
    /// Close the line and destroy the connection...
    /// </summary>
    void Close();

    /// <summary>
    /// StateMachine of the line.
    /// </summary>
    /// <returns></returns>
    Protocol.Response StateMachine();

    /// <summary>
    /// Get the list of MessageOutResult objects.
    /// </summary>
    /// <param name="getDelayedResultList"></param>
    /// <returns></returns>
    System.Collections.ArrayList GetMessageOutResultList(bool getDelayedResultList);

    /// <summary>
    /// Get the list of events.
    /// </summary>
    /// <returns></returns>
    System.Collections.ArrayList GetEventList();

    /// <summary>
    /// Get the list of the communication lines.
    /// </summary>
    /// <returns></returns>
    System.Collections.ArrayList GetTraceLogList();
  }
}
