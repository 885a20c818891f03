using System;
using System.Collections;

namespace A
{
	/// <summary>
	/// The event log the message server keeps, read a page at a time like the message store.
	/// </summary>
	public class BC : BB
	{
		public class YB : W
		{
			public new YB A()
			{
				return (YB)MemberwiseClone();
			}
		}

		/// <summary>
		/// One logged event: its time, type, text, details and the plug-ins it came from.
		/// </summary>
		public class Log
		{
			public DateTime Time;
			public string Type = "", Text = "", Details = "", ConnectorId = "", GatewayId = "";
		}

		public BC(string path, TD host, bool readOnly) : base(path, host, readOnly)
		{
		}

		/// <summary>
		/// Reads one page of the events of a gateway (group) or connector (groupAlias), as BB.A.
		/// </summary>
		public ArrayList A(long page, string group, string groupAlias, ref YB info)
		{
			try
			{
				ArrayList events = new ArrayList();
				foreach (Log entry in Read(typeof(Log)))
				{
					if ((group == "" || entry.GatewayId == group) && (groupAlias == "" || entry.ConnectorId == groupAlias))
					{
						events.Add(entry);
					}
				}
				return Page(events, page, info);
			}
			catch (Exception ex)
			{
				return new ArrayList { new TD.SD(ex.Message) };
			}
		}
	}
}
