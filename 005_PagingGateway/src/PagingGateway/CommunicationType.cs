/*
 * Labels a traced communication line as informational, sent, received or none.
 */
namespace PagingGateway
{
  public enum CommunicationType
  {
    None = 0,
    Information = 1,
    Send = 2,
    Receive = 3
  }
}
