namespace PagingGateway
{
  /// <summary>
  /// A paging protocol run over a connection; the connection and message must be set before
  /// StateMachine is called.
  /// </summary>
  public interface IProtocolInterface
  {
    /// <summary>
    /// Set the communication object.
    /// </summary>
    ICommunicationInterface Connection
    {
      set;
    }

    /// <summary>
    /// Set the Messageout.
    /// </summary>
    Weldador.PluginThread.MessageOutInfo MessageOut
    {
      // Setting null between batch calls ends the batch.
      set;
    }

    /// <summary>
    /// StateMachine for dialog with communication object.
    /// </summary>
    /// <returns></returns>
    Protocol.Response StateMachine();

    /// <summary>
    /// Get the list of Messageout results.
    /// </summary>
    /// <param name="getDelayedResultList"></param>
    /// <returns></returns>
    System.Collections.ArrayList GetMessageOutResultList(bool getDelayedResultList);

    /// <summary>
    /// Get the list of events.
    /// </summary>
    /// <returns></returns>
    System.Collections.ArrayList GetEventList();
  }
}
