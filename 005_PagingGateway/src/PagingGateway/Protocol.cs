namespace PagingGateway
{
	/// <summary>
	/// Summary description for Protocol.
	/// </summary>
    public class Protocol
    {
	    /// <summary>
	    /// Three outcomes a protocol step can report back to the caller.
	    /// </summary>
	    public enum Response {Busy, GetNextBatchCall, Done};

        public Protocol()
        {}
    }
}
