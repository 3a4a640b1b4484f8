/*
 * Groups user32 imports, window message constants and helpers that send strings to other windows
 * with WM_COPYDATA. A string goes from SendWindowsStringMessage, which ensures a trailing null, to
 * CopyData.Send. Send wraps the string in a COPYDATASTRUCT through CreateForString and delivers it
 * with a bounded SendMessageTimeout. AllowMessageForWindow opens a window's message filter so that
 * such messages can reach it from lower-integrity senders.
 */
using System;
using System.Runtime.InteropServices;

namespace IxneVia.Kernel32
{
	public class User32
	{
		/// <summary>
		/// Mirrors the native copy-data layout; being a struct, each copy holds the same lpData,
		/// and Dispose clears only the copy it runs on, so only one copy should free the block.
		/// </summary>
		public struct CopyData : IDisposable
		{
			private const uint WM_COPYDATA = 74u;

			public IntPtr dwData;

			public int cbData;

			public IntPtr lpData;

			[DllImport("user32.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Auto)]
			private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT target, SendMessageTimeoutFlags fuFlags, uint uTimeout, out UIntPtr lpdwResult);

			public void Dispose()
			{
				// Freeing requires lpData to come from the COM task allocator; zeroing it
				// afterwards makes a repeated Dispose a no-op.
				if (lpData != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(lpData);
					lpData = IntPtr.Zero;
					cbData = 0;
				}
			}

			/// <summary>
			/// Reads exactly cbData bytes as ANSI text, including any embedded nulls, whereas
			/// AsUnicodeString ignores cbData and stops at the first null UTF-16 character.
			/// </summary>
			public string AsAnsiString => Marshal.PtrToStringAnsi(lpData, cbData);

			public string AsUnicodeString => Marshal.PtrToStringUni(lpData);

			/// <summary>
			/// The Unicode argument is not used.
			/// </summary>
			public static COPYDATASTRUCT CreateForString(int dwData, string value, bool Unicode = false)
			{
				COPYDATASTRUCT result = default(COPYDATASTRUCT);
				result.dwData = new IntPtr(dwData);
				result.lpData = value;
				// cbData counts characters plus one: for "abc" it is 4, and for "abc\0" coming
				// from SendWindowsStringMessage it is 5.
				result.cbData = value.Length + 1;
				return result;
			}

			public static bool Send(IntPtr targetHandle, int dwData, string value, uint timeoutMs = 1000u, bool Unicode = false)
			{
				COPYDATASTRUCT lParam = CreateForString(dwData, value, Unicode);
				// SMTO_ABORTIFHUNG returns at once if the target is hung; the receiver's reply is
				// discarded, so true only means the send completed within timeoutMs.
				return SendMessageTimeout(targetHandle, WM_COPYDATA, IntPtr.Zero, ref lParam, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, timeoutMs, out var _).ToInt32() != 0;
			}

			[Flags]
			private enum SendMessageTimeoutFlags : uint
			{
				SMTO_NORMAL = 0u,
				SMTO_BLOCK = 1u,
				SMTO_ABORTIFHUNG = 2u,
				SMTO_NOTIMEOUTIFNOTHUNG = 8u
			}
		}

		public enum MessageFilterInfo : uint
		{
			None,
			AlreadyAllowed,
			AlreadyDisAllowed,
			AllowedHigher
		}

		public enum ChangeWindowMessageFilterExAction : uint
		{
			Reset,
			Allow,
			DisAllow
		}

		public struct CHANGEFILTERSTRUCT
		{
			public uint size;

			public MessageFilterInfo info;
		}

		public delegate int HookProc(int nCode, IntPtr wParam, long lParam);

		public const int WM_PAINT = 15;

		public const int WM_PRINT = 791;

		public const int WM_PRINTCLIENT = 792;

		public const int WM_ERASEBKGND = 20;

		public const int WM_USER = 1024;

		public const int WM_COPYDATA = 74;

		/// <summary>
		/// PRF_ values are single bits combined with OR, e.g. PRF_CLIENT | PRF_CHILDREN gives 20.
		/// </summary>
		public const int PRF_CHECKVISIBLE = 1;

		public const int PRF_NONCLIENT = 2;

		public const int PRF_CLIENT = 4;

		public const int PRF_ERASEBKGND = 8;

		public const int PRF_CHILDREN = 16;

		public const int PRF_OWNED = 32;

		public const int Visible = 1;

		public const int Invisible = 0;

		public const int CF_BITMAP = 2;

		public const int WH_CALLWNDPROC = 4;

		[DllImport("user32.dll", EntryPoint = "SetFocus")]
		public static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("User32.dll", EntryPoint = "GetDesktopWindow")]
		public static extern int GetDesktopWindow();

		[DllImport("User32.dll", EntryPoint = "GetWindowDC")]
		public static extern int GetWindowDC(int hWnd);

		[DllImport("User32.dll", EntryPoint = "GetWindowDC")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("User32.dll", EntryPoint = "ReleaseDC")]
		public static extern int ReleaseDC(int hWnd, int hDC);

		[DllImport("User32.dll", EntryPoint = "ReleaseDC")]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetWindowRect(IntPtr hWnd, ref RECT rect);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wparam, IntPtr lparam);

		[DllImport("User32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

		[DllImport("User32.dll", SetLastError = true)]
		public static extern int SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT lParam, uint fuFlags, uint timeout);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr GetDCEx(IntPtr hWnd, IntPtr hrgnClip, IntPtr flags);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr ShowWindow(IntPtr hwnd, int nCmdShow);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern int OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern int EmptyClipboard();

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetClipboardData(int uFormat, IntPtr hMem);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern int CloseClipboard();

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool IsIconic(IntPtr hwnd);

		public static uint MakeLParam(int LoWord, int HiWord)
		{
			// Masks LoWord to 16 bits and shifts HiWord above it: MakeLParam(5, 3) gives
			// 0x00030005, and a LoWord of -1 becomes 0xFFFF.
			return (uint)((HiWord << 16) | (LoWord & 0xFFFF));
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint msg, ChangeWindowMessageFilterExAction action, ref CHANGEFILTERSTRUCT changeInfo);

		public static bool AllowMessageForWindow(IntPtr i_HWnd, uint i_Msg)
		{
			try
			{
				// A zero handle returns false before any native call is made.
				if (i_HWnd == IntPtr.Zero)
				{
					return false;
				}
				CHANGEFILTERSTRUCT filter = default(CHANGEFILTERSTRUCT);
				// The native call expects size to hold this struct's marshaled size before it
				// fills info.
				filter.size = (uint)Marshal.SizeOf(filter);
				filter.info = MessageFilterInfo.None;
				return ChangeWindowMessageFilterEx(i_HWnd, i_Msg, ChangeWindowMessageFilterExAction.Allow, ref filter);
			}
			catch
			{
			}
			// Any exception from the call or its marshaling is swallowed and reported as false,
			// the same as a failed filter change.
			return false;
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetWindowsHookEx(int idHook, HookProc callback, IntPtr hMod, IntPtr dwThreadId);

		public static bool SendWindowsStringMessage(IntPtr hWnd, IntPtr wParam, string msg)
		{
			try
			{
				if (hWnd != IntPtr.Zero)
				{
					// A null msg throws here and is caught, returning false; the terminator is
					// appended only when it is missing.
					if (!msg.EndsWith("\0"))
					{
						msg += "\0";
					}
					// dwData is fixed at 0 and the wait is 5000 ms rather than Send's default of
					// 1000.
					return CopyData.Send(hWnd, 0, msg, 5000u);
				}
			}
			catch
			{
			}
			return false;
		}
	}
}
