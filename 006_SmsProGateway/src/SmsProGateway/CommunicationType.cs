namespace SmsProGateway
{
    /// <summary>
    /// Send and Receive lines get "&gt; " and "&lt; " in the test log; the rest get "- ".
    /// </summary>
    public enum CommunicationType
    {
        None,
        /// <summary>
        /// Client communication information
        /// </summary>
        Information,
        Send,
        Receive
    }
}
