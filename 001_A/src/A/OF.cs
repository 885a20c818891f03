using System.Collections;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The event log of the server, or of one gateway (group) or connector (groupAlias), a page at a
	/// time.
	/// </summary>
	public class OF : PageView
	{
		private BC logStore;
		private BC.YB info = new BC.YB();

		public OF(BC logStore, CD server, D settings, TD host, string group, string groupAlias)
			: base(server, host, group, groupAlias, "Time", "Type", "Event", "Details")
		{
			this.logStore = logStore;
		}

		protected override void Load(long page)
		{
			BC.YB pageInfo = info.A();
			ArrayList events = logStore.A(page, group, groupAlias, ref pageInfo);
			info = pageInfo;
			if (!IsDisposed)
			{
				Invoke(new NF(Show), new object[] { events, pageInfo });
			}
		}

		protected override ListViewItem Row(object record)
		{
			BC.Log entry = (BC.Log)record;
			return new ListViewItem(new string[] { entry.Time.ToString(server.Settings.DateTimeFormat), entry.Type, entry.Text, entry.Details });
		}
	}
}
