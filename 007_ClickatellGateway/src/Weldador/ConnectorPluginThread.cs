/*
 * Connector plugin thread limited to one concurrent call, whose GetMessageOut also drops the head
 * of messageOutList each time the base class hands out a message.
 */
using System.Collections;

namespace Weldador
{
    public class ConnectorPluginThread : PluginThread
    {
        public ConnectorPluginThread(string moduleId, string moduleName, Hashtable configuration)
        : base(moduleId, moduleName, configuration)
        {
            ConcurrentCalls = 1;
        }

        public new MessageOutInfo GetMessageOut()
        {
            MessageOutInfo messageOut = base.GetMessageOut();
            if (messageOut != null && messageOutList.Count > 0)
            {
                messageOutList.RemoveAt(0);
            }
            return messageOut;
        }
    }
}
