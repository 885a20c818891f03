using System;

namespace A
{
	/// <summary>
	/// The number of messages taken each day; counted when the page is first shown.
	/// </summary>
	public class JF : VD
	{
		public JF(BB messageStore, CD server, TD host, string group, string groupAlias)
			: base(messageStore, server, host, group, groupAlias)
		{
			VisibleChanged += delegate
			{
				if (Visible && IsHandleCreated)
				{
					A(-6L);
				}
			};
		}

		protected override string Key(JB.EB message)
		{
			return message.ep.ToString("yyyy-MM-dd");
		}
	}
}
