using System.Web;

// This namespace must be "Weldador".
namespace Weldador
{
	// The main thread of a Gateway plugin is derived from PluginThread.
	// Do not change the name of the class.
	public class GatewayPluginThread : PluginThread
	{
		// Constructor. Do not change!
		public GatewayPluginThread(string moduleId, string moduleName, System.Collections.Hashtable configuration) : base (moduleId, moduleName, configuration)
		{
			// ConcurrentCalls is set to 1, the same value as in ConnectorPluginThread.
			ConcurrentCalls = 1;
		}

		// Handles the message result and removes the message from the list.
		protected void PostMessageOutResult(MessageOutResultInfo messageOutResult)
		{
			// Let the base class do its thing.
			base.PostMessageOutResult(messageOutResult);

			// Remove message from messageOutList.
			if (messageOutList.Count > 0)
			{
				// Only the first entry whose recordId matches is removed, and later duplicates
				// stay. The loop must stop right after Remove, because enumeration cannot continue
				// over a list that was changed inside it.
				foreach (MessageOutInfo existingMessage in messageOutList)
				{
					if (existingMessage.recordId == messageOutResult.recordId)
					{
						messageOutList.Remove(existingMessage);
						break;
					}
				}
				// This runs whenever the list was non-empty, even when no entry matched.
				UpdateMessageOutCapacity();
			}
		}

		// Dispatches the message and removes the processed message from the list.
		protected void PostDispatchMessageOut(MessageOutInfo messageOut)
		{
			// Let the base class do its thing.
			base.PostDispatchMessageOut(messageOut);

			// Remove message from messageOutList.
			if (messageOutList.Count > 0)
			{
				// The head is dropped without checking recordId, so this relies on the dispatched
				// message being first in the list.
				messageOutList.RemoveAt(0);
				UpdateMessageOutCapacity();
			}
		}
	}
    public class ConnectorPluginThread : PluginThread
    {
        public ConnectorPluginThread(string moduleId, string moduleName, System.Collections.Hashtable configuration)
            : base(moduleId, moduleName, configuration)
        {
            ConcurrentCalls = 1;
        }
        public MessageOutInfo GetMessageOut()
        {
            MessageOutInfo messageOut = base.GetMessageOut();
            if (messageOut != null && messageOutList.Count > 0)
            {
                // we need to remove the getted messageOut from the list, otherwise it will stay in the message out list.
                messageOutList.RemoveAt(0);
            }
            return messageOut;
        }
    }
}
