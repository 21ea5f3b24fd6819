/*
 * Declares Win32 imports from user32.dll for finding a top-level or child window and sending it a
 * message, plus two message constants for use with SendMessage.
 */
using System;
using System.Runtime.InteropServices;

namespace TULP2G.Protocol
{
	class WindowsApi
	{
		public const int WM_CLOSE = 16;
		public const int BN_CLICKED = 245;

		/// <summary>
		/// Returns the window handle as an int, or zero when no window matches.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(int hWnd, int msg, int wParam, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);
	}
}
