/*
 * Gateway plugin thread limited to one concurrent call; it keeps messageOutList in step with
 * dispatched and finished messages and recalculates capacity after each removal.
 */
using System.Collections.Generic;
using System.Collections;

namespace Weldador
{
    public class GatewayPluginThread : PluginThread
    {
        public GatewayPluginThread(string moduleId, string moduleName, Hashtable configuration)
        : base(moduleId, moduleName, configuration)
        {
            ConcurrentCalls = 1;
        }


        protected void PostMessageOutResult(MessageOutResultInfo messageOutResult)
        {
            base.PostMessageOutResult(messageOutResult);
            if (messageOutList.Count > 0)
            {
                foreach (MessageOutInfo info in messageOutList)
                {
                    // The removal happens inside the foreach, but the break exits before the
                    // enumerator advances, so the list is not read again after it changes; only
                    // the first entry with a matching recordId is removed.
                    if (info.recordId == messageOutResult.recordId)
                    {
                        messageOutList.Remove(info);
                        break;
                    }
                }
                UpdateMessageOutCapacity();
            }

        }

        protected void PostDispatchMessageOut(MessageOutInfo messageOut)
        {
            base.PostDispatchMessageOut(messageOut);
            if (messageOutList.Count > 0)
            {
                messageOutList.RemoveAt(0);
                UpdateMessageOutCapacity();
            }
        }

    }
}
