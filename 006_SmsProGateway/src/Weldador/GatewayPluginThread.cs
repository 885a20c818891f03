using System.Collections;
using System.Web;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Weldador
{
	//=======================================================================================================
    // GatewayPluginThread
    //=======================================================================================================
    public class GatewayPluginThread : PluginThread
    {
        //----------
        public GatewayPluginThread(string moduleId, string moduleName, Hashtable configuration)
            : base(moduleId, moduleName, configuration)
        {
            this.ConcurrentCalls = 1; // Do not allow concurrency (for throttling support)
        }
        //----------
        protected override void PostMessageOutResult(PluginThread.MessageOutResultInfo messageOutResult)
        {
            // The base handling runs first, and the list entry is dropped only afterwards.
            base.PostMessageOutResult(messageOutResult);

            // Assume the message is finished (failed or succeeded) and remove it from the internal list
            if (messageOutList.Count > 0)
            {
                foreach (PluginThread.MessageOutInfo mo in messageOutList)
                {
                    // Entries are matched by record id, not by object identity.
                    if (mo.recordId == messageOutResult.recordId)
                    {
                        messageOutList.Remove(mo);
                        // Stop at the first match, so at most one entry is removed per result,
                        // even if record ids repeat.
                        break;
                    }
                }

                // Capacity is recalculated whenever the list was non-empty, even if no entry
                // matched the record id.
                this.UpdateMessageOutCapacity();
            }
        }
        //----------
        protected override void PostDispatchMessageOut(PluginThread.MessageOutInfo messageOut)
        {
            base.PostDispatchMessageOut(messageOut);

            // Assume the output message is sent and remove it from the internal list
            if (messageOutList.Count > 0)
            {
                // This takes the head of the list to be the dispatched message. That holds only
                // while calls stay serialized.
                messageOutList.RemoveAt(0);
                this.UpdateMessageOutCapacity();
            }
        }
    }
}
