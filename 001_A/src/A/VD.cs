/*
 * Counts a store's messages by state and shows one row per state with its count. Load runs on
 * PageView's worker thread, tallies the store's result by Key in a sorted table and marshals the
 * rows to Show on the UI thread.
 */
using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The number of messages of the server, or of one gateway (group) or connector (groupAlias), in
	/// each state.
	/// </summary>
	public class VD : PageView
	{
		private BB messageStore;

		/// <summary>
		/// The empty first column heading sits over the key, the second over its count.
		/// </summary>
		public VD(BB messageStore, CD server, TD host, string group, string groupAlias)
			: base(server, host, group, groupAlias, "", "Messages")
		{
			this.messageStore = messageStore;
		}

		protected virtual string Key(JB.EB message)
		{
			return message.er.ToString();
		}

		/// <summary>
		/// The page argument is not used. Each load reads from -6, the first page, with info.G
		/// raised to int.MaxValue, and counts all that comes back.
		/// </summary>
		protected override void Load(long page)
		{
			BB.W info = new BB.W();
			info.G = int.MaxValue;
			ArrayList messages = messageStore.A(-6, group, groupAlias, "", ref info);
			ArrayList rows = messages;
			// A lone TD.SD is a store failure. It goes to Show unchanged, so that Show can pass it
			// to the host.
			if (!(messages.Count == 1 && messages[0] is TD.SD))
			{
				SortedList counts = new SortedList();
				foreach (JB.EB message in messages)
				{
					string key = Key(message);
					// A missing key reads as null, so its count starts at 0; keys A, B, A end as
					// A=2, B=1.
					counts[key] = (counts[key] == null ? 0 : (int)counts[key]) + 1;
				}
				// Copying the SortedList gives DictionaryEntry items in key order, which Row
				// unpacks.
				rows = new ArrayList(counts);
			}
			if (!IsDisposed)
			{
				// Invoke blocks this worker until Show has run on the UI thread.
				Invoke(new UD(Show), new object[] { rows, info });
			}
		}

		protected override ListViewItem Row(object record)
		{
			DictionaryEntry count = (DictionaryEntry)record;
			return new ListViewItem(new string[] { (string)count.Key, count.Value.ToString() });
		}
	}
}
