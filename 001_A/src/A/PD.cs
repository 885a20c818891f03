using System.Reflection;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The about box: the program's name, version and copyright.
	/// </summary>
	public class PD : Form
	{
		public PD(string caption)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			AssemblyName name = assembly.GetName();
			Text = caption;
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			// Without maximize or minimize boxes the fixed dialog keeps its size.
			MaximizeBox = MinimizeBox = false;
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			label.Text = name.Name + " " + name.Version;
			foreach (AssemblyCopyrightAttribute copyright in assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false))
			{
				label.Text += "\n" + copyright.Copyright;
			}
			Controls.Add(label);
		}
	}
}
