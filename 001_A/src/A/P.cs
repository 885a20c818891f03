/*
 * Lets the user pick a folder, first through a shell COM dialog set to folder mode. If anything on
 * that path throws, the E dialog is used instead. The chosen path is stored back through NM.A, and
 * the returned DialogResult tells the caller whether it was set. The nested interfaces and enums
 * describe the shell types the COM path uses.
 */
namespace A
{
	public partial class P
	{
		/// <summary>
		/// HRESULT for a cancelled operation, which Show returns when the user dismisses the
		/// dialog.
		/// </summary>
		private const uint ErrorCancelled = 2147943623u;

		private string directoryPath;

		private string title;

		/// <summary>
		/// Turns a path into a shell ID list; a nonzero return skips setting the start folder.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHILCreateFromPath")]
		private static extern int SHILCreateFromPath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string path, out System.IntPtr idList, ref uint attributes);

		[System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHCreateShellItem")]
		private static extern int SHCreateShellItem(System.IntPtr parentIdList, System.IntPtr parentFolder, System.IntPtr idList, out P.IShellItem item);

		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
		private static extern System.IntPtr GetActiveWindow();

		public P()
		{
		}

		public string DirectoryPath
		{
			get
			{
				return this.directoryPath;
			}
			set
			{
				this.directoryPath = value;
			}
		}

		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}

		/// <summary>
		/// Returns OK with the new path stored, Cancel when the user backs out, or Abort when Show
		/// fails with any other HRESULT. An exception anywhere in the COM path falls through to the
		/// fallback dialog in the catch block.
		/// </summary>
		public System.Windows.Forms.DialogResult A(System.IntPtr ownerHandle)
		{
			try
			{
				P.IFileOpenDialog fileDialog = (P.IFileOpenDialog)new P.K();
				try
				{
					// The start folder is set only when BH.A reports false for the current path. A
					// failure in either shell call just leaves the dialog's own default folder.
					if (!BH.A(OM.A(this)))
					{
						uint attributes = 0u;
						System.IntPtr idList;
						if (P.SHILCreateFromPath(OM.A(this), out idList, ref attributes) == 0)
						{
							P.IShellItem folder;
							if (P.SHCreateShellItem(System.IntPtr.Zero, System.IntPtr.Zero, idList, out folder) == 0)
							{
								fileDialog.SetFolder(folder);
							}
							RM.A(idList);
						}
					}
					// PickFolders (32) plus ForceFileSystem (64) gives 96, which makes the open
					// dialog pick folders and limits it to file system locations.
					fileDialog.SetOptions(P.FileOpenOptions.ForceFileSystem | P.FileOpenOptions.PickFolders);
					// Show keeps its HRESULT through PreserveSig instead of throwing, so the
					// cancel code and other failure codes can be told apart here.
					uint result = fileDialog.Show(ownerHandle);
					if (result == P.ErrorCancelled)
					{
						return System.Windows.Forms.DialogResult.Cancel;
					}
					if (result != 0u)
					{
						return System.Windows.Forms.DialogResult.Abort;
					}
					P.IShellItem selectedItem;
					fileDialog.GetResult(out selectedItem);
					string fileName;
					// The file system path form of the item is the string stored as the result.
					selectedItem.GetDisplayName(P.ShellItemDisplayName.FileSysPath, out fileName);
					NM.A(this, fileName);
					return System.Windows.Forms.DialogResult.OK;
				}
				finally
				{
					// Runs on every exit from the try block, including the Cancel and Abort
					// returns.
					QM.A(fileDialog);
				}
			}
			catch
			{
				// The other interface methods lack PreserveSig, so their failing HRESULTs arrive
				// here as exceptions. When BH.A reports true for the current path, TL.A() supplies
				// the starting path before it is handed to the fallback dialog.
				E folderDialog = new E();
				IK.A(folderDialog, PM.A(this));
				if (BH.A(OM.A(this)))
				{
					NM.A(this, TL.A());
				}
				folderDialog.A(OM.A(this));
				folderDialog.A(true);
				if (RL.A(folderDialog) == System.Windows.Forms.DialogResult.OK)
				{
					NM.A(this, folderDialog.A());
					return System.Windows.Forms.DialogResult.OK;
				}
				return System.Windows.Forms.DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Members must stay in vtable order because COM calls them by slot. Parameterless
		/// placeholders such as SetFileTypes and Advise only hold their slots so that later members
		/// line up, and calling them would pass the wrong arguments.
		/// </summary>
		[System.Runtime.InteropServices.ComImport]
		[System.Runtime.InteropServices.Guid("42f85136-db7e-439c-85f1-e4075d135fc8")]
		[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		private interface IFileOpenDialog
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
			uint Show([System.Runtime.InteropServices.In] System.IntPtr parent);

			void SetFileTypes();

			void SetFileTypeIndex([System.Runtime.InteropServices.In] uint index);

			void GetFileTypeIndex(out uint index);

			void Advise();

			void Unadvise();

			void SetOptions([System.Runtime.InteropServices.In] P.FileOpenOptions options);

			void GetOptions(out P.FileOpenOptions options);

			void SetDefaultFolder(P.IShellItem item);

			void SetFolder(P.IShellItem item);

			void GetFolder(out P.IShellItem item);

			void GetCurrentSelection(out P.IShellItem item);

			void SetFileName([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name);

			void GetFileName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string name);

			void SetTitle([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string title);

			void SetOkButtonLabel([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string text);

			void SetFileNameLabel([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string label);

			void GetResult(out P.IShellItem item);

			void AddPlace(P.IShellItem item, int place);

			void SetDefaultExtension([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string extension);

			void Close(int result);

			void SetClientGuid();

			void ClearClientData();

			void SetFilter([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] System.IntPtr filter);

			void GetResults([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out System.IntPtr items);

			void GetSelectedItems([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out System.IntPtr items);
		}

		/// <summary>
		/// The same slot-order rule applies here; only GetDisplayName is called.
		/// </summary>
		[System.Runtime.InteropServices.ComImport]
		[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
		[System.Runtime.InteropServices.Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
		private interface IShellItem
		{
			void BindToHandler();

			void GetParent();

			void GetDisplayName([System.Runtime.InteropServices.In] P.ShellItemDisplayName displayName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] out string name);

			void GetAttributes();

			void Compare();
		}

		/// <summary>
		/// Each value passed to GetDisplayName selects which form of the item's name comes back.
		/// </summary>
		private enum ShellItemDisplayName : uint
		{
			DesktopAbsoluteEditing = 2147794944u,
			DesktopAbsoluteParsing = 2147647488u,
			FileSysPath = 2147844096u,
			NormalDisplay = 0u,
			ParentRelative = 2148007937u,
			ParentRelativeEditing = 2147684353u,
			ParentRelativeForAddressBar = 2147991553u,
			ParentRelativeParsing = 2147581953u,
			Url = 2147909632u
		}

		/// <summary>
		/// Flag values are combined with bitwise OR before being passed to SetOptions.
		/// </summary>
		[System.Flags]
		private enum FileOpenOptions
		{
			AllNonStorageItems = 128,
			AllowMultiSelect = 512,
			CreatePrompt = 8192,
			DefaultNoMiniMode = 536870912,
			DontAddToRecent = 33554432,
			FileMustExist = 4096,
			ForceFileSystem = 64,
			ForceShowHidden = 268435456,
			HideMruPlaces = 131072,
			HidePinnedPlaces = 262144,
			NoChangeDir = 8,
			NoDereferenceLinks = 1048576,
			NoReadOnlyReturn = 32768,
			NoTestFileCreate = 65536,
			NoValidate = 256,
			OverwritePrompt = 2,
			PathMustExist = 2048,
			PickFolders = 32,
			ShareAware = 16384,
			StrictFileTypes = 4
		}
	}
}
