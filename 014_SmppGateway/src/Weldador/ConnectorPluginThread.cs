/*
 * Builds a connector plugin thread that handles one call at a time and drops the head of its
 * pending out-list whenever a message is fetched.
 */
using System;
using System.Collections;
using System.Runtime;
using System.Net.Sockets;

namespace Weldador
{
	public class ConnectorPluginThread: PluginThread
	{
		public ConnectorPluginThread(String moduleId, String moduleName, Hashtable configuration) :
			base(moduleId, moduleName, configuration)
		{
			ConcurrentCalls = 1;
		}

		/// <summary>
		/// Declared with new, so this removal runs only when called through a ConnectorPluginThread
		/// reference; a null result leaves the list untouched.
		/// </summary>
		public new MessageOutInfo GetMessageOut()
		{
			MessageOutInfo messageOut = base.GetMessageOut();
			if(messageOut != null)
			{
				if(messageOutList.Count > 0)
				{
					messageOutList.RemoveAt(0);
				}
			}
			return messageOut;
		}

	}

}
