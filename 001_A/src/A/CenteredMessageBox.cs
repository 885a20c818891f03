/*
 * Shows standard Windows Forms message boxes and, when an owner window is given, moves each box to
 * the centre of that owner. An owner overload stores the owner in shared static state, and
 * Initialize then installs a hook for the current thread before MessageBox.Show runs. The hook
 * waits for message 5, centres the window it arrived for with CenterWindow, then removes itself
 * and clears the owner. Only one hook can be pending at a time, so overlapping calls on these
 * static fields are refused.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace A
{
	public class CenteredMessageBox
	{
		/// <summary>
		/// Hook type that Initialize passes as the literal 12. It makes the hook see each message
		/// after the window procedure has handled it.
		/// </summary>
		public const int WH_CALLWNDPROCRET = 12;

		/// <summary>
		/// Owner to centre on. It is non-null only between an owner overload and the hook's
		/// cleanup, and Initialize installs a hook only when it is set.
		/// </summary>
		private static System.Windows.Forms.IWin32Window _hOwner;

		/// <summary>
		/// Holds the hook delegate for the life of the class, so the garbage collector cannot
		/// reclaim it while native code still calls it.
		/// </summary>
		private static CenteredMessageBox.HookProc _hookProc;

		/// <summary>
		/// Handle of the installed hook, or zero when none is pending. Initialize treats a non-zero
		/// value as a reason to refuse another Show.
		/// </summary>
		private static nint _hHook;

		public delegate nint HookProc(int nCode, nint wParam, nint lParam);

		public delegate void TimerProc(nint hWnd, uint uMsg, nuint nIDEvent, uint dwTime);

		public enum MessageBoxResult
		{
			OK,
			Cancel,
			Abort,
			Retry,
			Ignore,
			Yes,
			No,
			Close,
			Help,
			TryAgain
		}

		/// <summary>
		/// Managed view of the record the hook receives through lParam. The field order must match
		/// the native layout, or Marshal.PtrToStructure reads the wrong members.
		/// </summary>
		public struct CallWndProcRetStruct
		{
			public nint Result;

			public nint LParam;

			public nint WParam;

			public uint Message;

			public nint Hwnd;
		}

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(nint hWnd, ref System.Drawing.Rectangle rect);

		[DllImport("user32.dll")]
		private static extern int MoveWindow(nint hWnd, int x, int y, int width, int height, bool repaint);

		[DllImport("User32.dll")]
		public static extern nuint SetTimer(nint hWnd, nuint nIDEvent, uint elapse, CenteredMessageBox.TimerProc timerProc);

		[DllImport("User32.dll")]
		public static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

		[DllImport("user32.dll")]
		public static extern nint SetWindowsHookEx(int idHook, CenteredMessageBox.HookProc hookProc, nint hInstance, int threadId);

		[DllImport("user32.dll")]
		public static extern int UnhookWindowsHookEx(nint hHook);

		[DllImport("user32.dll")]
		public static extern nint CallNextHookEx(nint hHook, int nCode, nint wParam, nint lParam);

		[DllImport("user32.dll")]
		public static extern int GetWindowTextLength(nint hWnd);

		[DllImport("user32.dll")]
		public static extern int GetWindowText(nint hWnd, StringBuilder text, int maxLength);

		[DllImport("user32.dll")]
		public static extern int EndDialog(nint hDlg, nint result);

		static CenteredMessageBox()
		{
			CenteredMessageBox._hookProc = new CenteredMessageBox.HookProc(CenteredMessageBox.MessageBoxHookProc);
			CenteredMessageBox._hHook = System.IntPtr.Zero;
		}

		public static System.Windows.Forms.DialogResult Show(string text)
		{
			// With no stored owner, Initialize installs nothing, but it still throws if an earlier
			// owner hook is pending.
			CenteredMessageBox.Initialize();
			return MessageBox.Show(text);
		}

		public static System.Windows.Forms.DialogResult Show(string text, string caption)
		{
			CenteredMessageBox.Initialize();
			return MessageBox.Show(text, caption);
		}

		public static System.Windows.Forms.DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons)
		{
			CenteredMessageBox.Initialize();
			return MessageBox.Show(text, caption, buttons);
		}

		public static System.Windows.Forms.DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
		{
			CenteredMessageBox.Initialize();
			return MessageBox.Show(text, caption, buttons, icon);
		}

		public static System.Windows.Forms.DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxDefaultButton defaultButton)
		{
			CenteredMessageBox.Initialize();
			return MessageBox.Show(text, caption, buttons, icon, defaultButton);
		}

		public static System.Windows.Forms.DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxDefaultButton defaultButton, System.Windows.Forms.MessageBoxOptions options)
		{
			CenteredMessageBox.Initialize();
			return MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
		}

		/// <summary>
		/// The owner is cleared once the box has been centred, so later overloads without an owner
		/// install no hook.
		/// </summary>
		public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window _owner, string text)
		{
			// The owner must be stored before Initialize, which reads it to decide whether to
			// hook.
			CenteredMessageBox._hOwner = _owner;
			CenteredMessageBox.Initialize();
			return MessageBox.Show(_owner, text);
		}

		public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window _owner, string text, string caption)
		{
			CenteredMessageBox._hOwner = _owner;
			CenteredMessageBox.Initialize();
			return MessageBox.Show(_owner, text, caption);
		}

		public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window _owner, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons)
		{
			CenteredMessageBox._hOwner = _owner;
			CenteredMessageBox.Initialize();
			return MessageBox.Show(_owner, text, caption, buttons);
		}

		public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window _owner, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
		{
			CenteredMessageBox._hOwner = _owner;
			CenteredMessageBox.Initialize();
			return MessageBox.Show(_owner, text, caption, buttons, icon);
		}

		public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window _owner, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxDefaultButton defaultButton)
		{
			CenteredMessageBox._hOwner = _owner;
			CenteredMessageBox.Initialize();
			return MessageBox.Show(_owner, text, caption, buttons, icon, defaultButton);
		}

		public static System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window _owner, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxDefaultButton defaultButton, System.Windows.Forms.MessageBoxOptions options)
		{
			CenteredMessageBox._hOwner = _owner;
			CenteredMessageBox.Initialize();
			return MessageBox.Show(_owner, text, caption, buttons, icon, defaultButton, options);
		}

		private static void Initialize()
		{
			// A non-zero handle means an earlier owner box has not yet seen message 5, and
			// installing another hook would lose the first handle.
			if (CenteredMessageBox._hHook != System.IntPtr.Zero)
			{
				throw new System.Exception("You may call show only once");
			}
			if (CenteredMessageBox._hOwner != null)
			{
				// Hooks only the calling thread, with a zero module handle, since that is the
				// thread on which MessageBox.Show creates the box next.
				CenteredMessageBox._hHook = CenteredMessageBox.SetWindowsHookEx(12, CenteredMessageBox._hookProc, System.IntPtr.Zero, AppDomain.GetCurrentThreadId());
			}
		}

		private static nint MessageBoxHookProc(int nCode, nint wParam, nint lParam)
		{
			// Negative codes are passed on untouched.
			if (nCode < 0)
			{
				return CenteredMessageBox.CallNextHookEx(CenteredMessageBox._hHook, nCode, wParam, lParam);
			}
			CenteredMessageBox.CallWndProcRetStruct msg = (CenteredMessageBox.CallWndProcRetStruct)Marshal.PtrToStructure(lParam, typeof(CenteredMessageBox.CallWndProcRetStruct));
			// Copied first because the finally block zeroes the field, and the chain call below
			// still needs the handle this hook was registered with.
			nint hHook = CenteredMessageBox._hHook;
			// The first message 5 seen on this thread ends the hook, and its Hwnd is taken as the
			// window to move. Other messages pass through without action.
			if (msg.Message == 5u)
			{
				try
				{
					CenteredMessageBox.CenterWindow(msg.Hwnd);
				}
				finally
				{
					// Runs even when centring throws, so the hook never outlives one box and the
					// next Show is not refused.
					CenteredMessageBox.UnhookWindowsHookEx(CenteredMessageBox._hHook);
					CenteredMessageBox._hHook = System.IntPtr.Zero;
					CenteredMessageBox._hOwner = null;
				}
			}
			return CenteredMessageBox.CallNextHookEx(hHook, nCode, wParam, lParam);
		}

		private static void CenterWindow(nint hChildWnd)
		{
			System.Drawing.Rectangle childRect = new System.Drawing.Rectangle(0, 0, 0, 0);
			// GetWindowRect writes left, top, right and bottom into the four Rectangle fields in
			// that order, so Width holds the right edge and Height the bottom edge.
			CenteredMessageBox.GetWindowRect(hChildWnd, ref childRect);
			// Right minus left gives the real width. For a box at left 100, top 50, right 500,
			// bottom 350, this yields 400 by 300.
			int width = childRect.Width - childRect.X;
			int height = childRect.Height - childRect.Y;
			System.Drawing.Rectangle ownerRect = new System.Drawing.Rectangle(0, 0, 0, 0);
			CenteredMessageBox.GetWindowRect(CenteredMessageBox._hOwner.Handle, ref ownerRect);
			System.Drawing.Point center = default(System.Drawing.Point);
			center.X = 0;
			center.Y = 0;
			// Midpoint of the owner, found the same way: for an owner spanning 0,0 to 1000,800,
			// the centre is 500,400.
			center.X = ownerRect.X + (ownerRect.Width - ownerRect.X) / 2;
			center.Y = ownerRect.Y + (ownerRect.Height - ownerRect.Y) / 2;
			System.Drawing.Point topLeft = default(System.Drawing.Point);
			topLeft.X = 0;
			topLeft.Y = 0;
			// Half the box size back from the centre. With the sizes above, the box lands at
			// 300,250.
			topLeft.X = center.X - width / 2;
			topLeft.Y = center.Y - height / 2;
			// Clamped so that a box larger than its owner, or an owner near the top-left edge, is
			// not placed at negative coordinates. The right and bottom edges are not limited.
			topLeft.X = ((topLeft.X < 0) ? 0 : topLeft.X);
			topLeft.Y = ((topLeft.Y < 0) ? 0 : topLeft.Y);
			// The size is passed back unchanged, so only the position moves, and no repaint is
			// requested.
			CenteredMessageBox.MoveWindow(hChildWnd, topLeft.X, topLeft.Y, width, height, false);
		}
	}
}
