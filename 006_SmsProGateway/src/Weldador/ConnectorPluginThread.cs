using System.Collections;
using System.Web;

namespace Weldador
{
	//=======================================================================================================
    // ConnectorPluginThread
    //=======================================================================================================
    public class ConnectorPluginThread : PluginThread
    {
        //----------
		public ConnectorPluginThread(string moduleId, string moduleName, Hashtable configuration) : base(moduleId, moduleName, configuration)
        {
            this.ConcurrentCalls = 1; // Do not allow concurrency (for throttling support)
   		}
        //----------
        public new PluginThread.MessageOutInfo GetMessageOut()
        {
            PluginThread.MessageOutInfo messageOut = base.GetMessageOut();

            // Assume the output message is sent and remove it from the internal list
            if ((messageOut != null) && 
                (messageOutList.Count > 0))
            {
                // Only the head entry is removed, and only when the base returned a message. An
                // empty list or a null result leaves the list untouched, and capacity is not
                // updated here.
                messageOutList.RemoveAt(0);
            }

            return messageOut;
        }
    }
}
