using System;
using System.Reflection;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The options: every general setting of the server in a table of names and values, and what
	/// the information file and the program's secure protocols say.
	/// </summary>
	public class ZE : DialogForm
	{
		private CD.GeneralSettings settings;
		private DataGridView grid = new DataGridView();

		public ZE(CD server, string optionsFolder, D store, bool securityProtocolsSet, bool tls13Enabled, string information)
		{
			grid.Dock = DockStyle.Fill;
			grid.AllowUserToAddRows = false;
			grid.Columns.Add("", "");
			grid.Columns.Add("", "");
			grid.Columns[0].ReadOnly = true;
			grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			Label about = new Label();
			about.Dock = DockStyle.Top;
			about.AutoSize = true;
			about.Text = information + (securityProtocolsSet ? " TLS" : "") + (tls13Enabled ? " 1.3" : "");
			AddButton(new Button(), "OK", delegate { Save(); });
			Controls.Add(grid);
			Controls.Add(about);
		}

		/// <summary>
		/// The folder of the gateways' data.
		/// </summary>
		public void A(string dataFolder)
		{
		}

		/// <summary>
		/// Shows the settings' fields of text, number, yes/no and time span.
		/// </summary>
		public void A(CD.GeneralSettings settings)
		{
			this.settings = settings;
			grid.Rows.Clear();
			foreach (FieldInfo field in typeof(CD.GeneralSettings).GetFields())
			{
				if (field.FieldType == typeof(string) || field.FieldType == typeof(int) || field.FieldType == typeof(bool) || field.FieldType == typeof(TimeSpan))
				{
					grid.Rows.Add(field.Name, Convert.ToString(field.GetValue(settings)));
				}
			}
		}

		public CD.GeneralSettings A()
		{
			return settings;
		}

		private void Save()
		{
			try
			{
				foreach (DataGridViewRow row in grid.Rows)
				{
					FieldInfo field = typeof(CD.GeneralSettings).GetField((string)row.Cells[0].Value);
					string text = Convert.ToString(row.Cells[1].Value);
					field.SetValue(settings, field.FieldType == typeof(TimeSpan) ? TimeSpan.Parse(text) : Convert.ChangeType(text, field.FieldType));
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
	}
}
