using System;
using Weldador;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// Status and log host: shows the last event in the main window's status strip.
	/// </summary>
	public class TD
	{
		// The event types, as the plug-ins name them.
		public static readonly string C = ThreadBase.EventError;
		public static readonly string D = ThreadBase.EventWarning;
		public static readonly string pp = ThreadBase.EventInformation;

		/// <summary>
		/// What a store hands back instead of a page when it cannot be read.
		/// </summary>
		public class SD
		{
			public string A = "";
			public SD(string message)
			{
				A = message;
			}
		}

		private StatusStrip statusStrip;
		private string lastEvent = "";

		public TD(StatusStrip statusStrip, ImageList imageList)
		{
			this.statusStrip = statusStrip;
		}

		/// <summary>
		/// Shows the last event again after a status refresh.
		/// </summary>
		public void A()
		{
			Show(lastEvent);
		}

		public void A(SD exit)
		{
			A(DateTime.Now, C, exit.A, "");
		}

		public void A(DateTime time, string type, string message, string details)
		{
			lastEvent = time.ToString() + " " + message;
			Show(lastEvent);
		}

		public void B(DateTime time, string type, string message, string details, string connectorId, string gatewayId, string client)
		{
			A(time, type, message, details);
		}

		private void Show(string text)
		{
			if (statusStrip == null || statusStrip.IsDisposed || statusStrip.Items.Count == 0)
			{
				return;
			}
			if (statusStrip.InvokeRequired)
			{
				statusStrip.BeginInvoke(new MethodInvoker(delegate { Show(text); }));
				return;
			}
			if (text != "")
			{
				statusStrip.Items[0].Text = text;
			}
		}
	}
}
