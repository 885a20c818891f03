namespace A
{
	/// <summary>
	/// Save-file dialog: A sets the filter, B the title, C the file name (or the folder to start in).
	/// </summary>
	internal class H
	{
		protected System.Windows.Forms.FileDialog dialog;

		public H() : this(new System.Windows.Forms.SaveFileDialog())
		{
		}

		protected H(System.Windows.Forms.FileDialog dialog)
		{
			this.dialog = dialog;
		}

		public void A(string filter)
		{
			dialog.Filter = filter;
		}

		public void B(string title)
		{
			dialog.Title = title;
		}

		public string B()
		{
			return dialog.Title;
		}

		public void C(string fileName)
		{
			if (System.IO.Directory.Exists(fileName))
			{
				dialog.InitialDirectory = fileName;
			}
			else
			{
				dialog.FileName = fileName;
			}
		}

		/// <summary>
		/// The chosen file.
		/// </summary>
		public string C()
		{
			return dialog.FileName;
		}

		public System.Windows.Forms.DialogResult A(System.Windows.Forms.IWin32Window owner)
		{
			return dialog.ShowDialog(owner);
		}
	}
}
