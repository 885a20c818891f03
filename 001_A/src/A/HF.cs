using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The message log: when each message of the server, or of one gateway (group) or connector
	/// (groupAlias), was taken and what became of it, a page at a time.
	/// </summary>
	public class HF : PageView
	{
		private BB messageStore;
		private BB.W info = new BB.W();

		public HF(BB messageStore, CD server, TD host, string group, string groupAlias)
			: base(server, host, group, groupAlias, "Time", "Done", "State", "Result")
		{
			this.messageStore = messageStore;
		}

		protected override void Load(long page)
		{
			BB.W pageInfo = info.A();
			ArrayList messages = messageStore.A(page, group, groupAlias, "", ref pageInfo);
			info = pageInfo;
			if (!IsDisposed)
			{
				Invoke(new UD(Show), new object[] { messages, pageInfo });
			}
		}

		protected override ListViewItem Row(object record)
		{
			JB.EB message = (JB.EB)record;
			string done = message.eq == System.DateTime.MaxValue ? "" : message.eq.ToString(server.Settings.DateTimeFormat);
			return new ListViewItem(new string[] { message.ep.ToString(server.Settings.DateTimeFormat), done, message.er.ToString(), message.P });
		}
	}
}
