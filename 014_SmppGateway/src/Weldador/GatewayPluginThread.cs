/*
 * Runs a gateway plugin thread with one concurrent call, trimming the pending out-list after each
 * dispatch or result and then updating capacity.
 */
using System;
using System.Collections;
using System.Runtime;
using System.Net.Sockets;

namespace Weldador
{
	public class GatewayPluginThread: PluginThread
	{
		public GatewayPluginThread(String moduleId, String moduleName, Hashtable configuration) :
		base(moduleId, moduleName, configuration)
		{
			ConcurrentCalls = 1;
		}

		protected void PostMessageOutResult( MessageOutResultInfo messageOutResult )
		{
			base.PostMessageOutResult(messageOutResult);
			if(messageOutList.Count > 0)
			{
				foreach(MessageOutInfo messageOut0 in messageOutList)
				{
					if(messageOut0.recordId == messageOutResult.recordId)
					{
						messageOutList.Remove(messageOut0);
						// The break ends the loop right after Remove, so the changed list is not
						// enumerated further and only the first entry with a matching recordId
						// goes.
						break;
					}
				}
				UpdateMessageOutCapacity();
			}
		}

		protected void PostDispatchMessageOut( MessageOutInfo messageOut )
		{
			base.PostDispatchMessageOut(messageOut);
			if(messageOutList.Count > 0)
			{
				// Removes the head entry, not a lookup of messageOut, so the dispatched message is
				// taken to be the oldest pending one.
				messageOutList.RemoveAt(0);
				UpdateMessageOutCapacity();
			}
		}

	}

}
