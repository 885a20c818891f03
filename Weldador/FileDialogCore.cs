using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Weldador
{
	/// <summary>
	/// The file dialogs the plug-ins open from a window handle: the framework's dialogs, owned by
	/// the window of that handle.
	/// </summary>
	public abstract class FileDialogCore
	{
		public string Filter = "";
		public string InitialDirectory = "";
		public string FileName = "";
		public string Title = "";

		protected abstract FileDialog CreateDialog();

		public DialogResult ShowDialog(IntPtr ownerHandle)
		{
			using (FileDialog dialog = CreateDialog())
			{
				dialog.Filter = Filter;
				dialog.InitialDirectory = InitialDirectory;
				dialog.FileName = FileName;
				dialog.Title = Title;
				Control owner = Control.FromHandle(ownerHandle);
				DialogResult result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
				if (result == DialogResult.OK)
					FileName = dialog.FileName;
				return result;
			}
		}
	}

	public class OpenFileDialogCore : FileDialogCore
	{
		protected override FileDialog CreateDialog()
		{
			return new OpenFileDialog();
		}
	}

	public class SaveFileDialogCore : FileDialogCore
	{
		protected override FileDialog CreateDialog()
		{
			return new SaveFileDialog();
		}
	}

	/// <summary>
	/// Shows the files of a folder (a module's log folder) and opens the one the user picks.
	/// </summary>
	public class OpenDirectoryDialogCore : OpenFileDialogCore
	{
		public void ShowDirectory(IntPtr ownerHandle)
		{
			if (ShowDialog(ownerHandle) == DialogResult.OK && File.Exists(FileName))
			{
				try
				{
					Process.Start(FileName);
				}
				catch (Exception)
				{
					// No program is registered for the file.
				}
			}
		}
	}
}
