using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The reminder shown while the server is not registered: buy a licence, install one, or go on.
	/// </summary>
	public class RD : Form
	{
		public enum QD
		{
			A,
			B,
			C
		}

		private QD choice = QD.A;

		public RD(CD server)
		{
			Text = server.License.ProductName;
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.AutoSize = true;
			panel.FlowDirection = FlowDirection.TopDown;
			Label label = new Label();
			label.AutoSize = true;
			label.Text = server.License.ProductName + " " + server.License.Edition;
			panel.Controls.Add(label);
			panel.Controls.Add(Button(Localizer.GetString("Buy a licence"), QD.B));
			panel.Controls.Add(Button(Localizer.GetString("Install a licence"), QD.C));
			panel.Controls.Add(Button(Localizer.GetString("Continue"), QD.A));
			Controls.Add(panel);
		}

		private Button Button(string text, QD result)
		{
			Button button = new Button();
			button.Text = text;
			button.AutoSize = true;
			button.Click += delegate
			{
				choice = result;
				Close();
			};
			return button;
		}

		/// <summary>
		/// What the user chose: B buy, C install, A neither.
		/// </summary>
		public QD A()
		{
			return choice;
		}
	}
}
