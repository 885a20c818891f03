using System;
using System.Drawing;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// The task pane: a title and links, some of them in named groups that show only while their
	/// group is the current one.
	/// </summary>
	public class JD : FlowLayoutPanel
	{
		private Label title = new Label();

		public JD()
		{
			FlowDirection = FlowDirection.TopDown;
			WrapContents = false;
			AutoScroll = true;
			title.AutoSize = true;
			title.Font = new Font(Font, FontStyle.Bold);
			Controls.Add(title);
		}

		public void A(string text)
		{
			title.Text = text;
		}

		/// <summary>
		/// Adds a link; a null group shows it always.
		/// </summary>
		public void A(string text, string group, Image image, EventHandler click)
		{
			LinkLabel link = new LinkLabel();
			link.Text = text;
			link.Image = image;
			link.ImageAlign = ContentAlignment.MiddleLeft;
			link.Padding = new Padding(image == null ? 0 : 18, 0, 0, 0);
			link.AutoSize = true;
			link.LinkClicked += delegate { click(link, EventArgs.Empty); };
			Add(link, group);
		}

		/// <summary>
		/// Adds a group's heading.
		/// </summary>
		public void B(string text, string group)
		{
			Label heading = new Label();
			heading.Text = text;
			heading.AutoSize = true;
			heading.Font = title.Font;
			Add(heading, group);
		}

		/// <summary>
		/// Shows the group, and hides the others.
		/// </summary>
		public void B(string group)
		{
			foreach (Control control in Controls)
			{
				control.Visible = control.Tag == null || (string)control.Tag == group;
			}
		}

		/// <summary>
		/// Removes every link and heading.
		/// </summary>
		public void C()
		{
			for (int i = Controls.Count - 1; i >= 0; i--)
			{
				if (Controls[i] != title)
				{
					Controls[i].Dispose();
				}
			}
		}

		private void Add(Control control, string group)
		{
			control.Tag = group;
			control.Visible = group == null;
			Controls.Add(control);
		}
	}
}
