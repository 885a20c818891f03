/*
 * Names kinds of communication: none, information, send or receive.
 */
namespace SmppGateway
{
    public enum CommunicationType 
    {
        None = 0
        , Information = 1
        , Send = 2
        , Receive = 3       
    }
}
