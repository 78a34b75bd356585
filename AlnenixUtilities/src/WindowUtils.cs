/*
 * Controls top-level windows through user32 P/Invoke calls. SendWindowCommandToProcess and
 * IsProcessWindowMaximized look up processes by image name, take the first match's main window
 * handle and read its WINDOWPLACEMENT. The first sets showCmd from a command word and writes the
 * placement back, and the second compares showCmd with the maximized value. The STRETCH command
 * instead shows the window normally and resizes it to the primary screen's bounds. The other
 * public methods are thin wrappers over FindWindow, ShowWindow and SetForegroundWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Alnenix.Utilities
{
	public class WindowUtils
	{
		[DllImport("User32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern IntPtr FindWindow(string lpClassName,string lpWindowName);

		private struct POINTAPI
		{
			public int x;
			public int y;
		}

		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		/// <summary>
		/// Mirrors the Win32 WINDOWPLACEMENT layout field by field; the marshaller needs the same
		/// order and int sizes.
		/// </summary>
		private struct WINDOWPLACEMENT
		{
			public int length;
			public int flags;
			public int showCmd;
			public POINTAPI ptMinPosition;
			public POINTAPI ptMaxPosition;
			public RECT rcNormalPosition;
		}

		/// <summary>
		/// The handle is declared int, so callers convert their IntPtr with ToInt32 first.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int GetWindowPlacement(int hWnd,ref WINDOWPLACEMENT lpwndpl);
		[DllImport("user32.dll")]
		private static extern int SetWindowPlacement(int hWnd,ref WINDOWPLACEMENT lpwndpl);

        [DllImport("User32.dll")]
        public extern static bool SetWindowPos(IntPtr hWnd, IntPtr signal, int X, int Y, int cx, int cy, int uFlags);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd,int Msg,IntPtr wParam,IntPtr lParam);

		[DllImport("User32.dll")]
		public extern static bool ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// Values written into WINDOWPLACEMENT.showCmd or passed to ShowWindow.
		/// </summary>
		private const short SW_SHOWMAXIMIZED = 3;
		private const short SW_SHOWMINIMIZED = 2;
		private const short SW_SHOWNORMAL = 1;
		private const short SW_RESTORE = 9;

		public static void SendWindowCommandToProcess(string processImage, string command) 
		{
			// GetProcessesByName takes the name without its .exe extension; only the first process
			// returned is affected, and with none the call does nothing.
			Process[] processList = System.Diagnostics.Process.GetProcessesByName(processImage);
			if(processList.Length == 0) {
				return;
			}
			IntPtr MyHWND 			= processList[0].MainWindowHandle;		
			int MyHWNDInt 			= MyHWND.ToInt32(); 
			WINDOWPLACEMENT wPlacement = new WINDOWPLACEMENT();
			// GetWindowPlacement and SetWindowPlacement fail unless length holds the structure's size.
			wPlacement.length = Marshal.SizeOf(wPlacement);
			GetWindowPlacement(MyHWNDInt,ref wPlacement);
			// ToUpper makes the match case-insensitive; an unknown word leaves showCmd as read, so
			// SetWindowPlacement writes back the current placement unchanged.
			switch(command.ToUpper()) {
				case "MAXIMIZE":
					{
						wPlacement.showCmd = SW_SHOWMAXIMIZED;
        				break;
					}
				case "MINIMIZE":
					{
        				wPlacement.showCmd = SW_SHOWMINIMIZED;
        				break;
					}
				case "RESTORE":
					{
                        wPlacement.showCmd = SW_RESTORE;
                        break;
					}
				case "NORMAL":
					{
                        wPlacement.showCmd = SW_SHOWNORMAL;
                        break;
					}
                case "STRETCH":
                    {
                        ShowWindow(MyHWND, SW_SHOWNORMAL);
                        // Moves the window to 0,0 and sizes it to the primary screen, for example
                        // 1920 by 1080, then returns before SetWindowPlacement runs.
                        SetWindowPos(MyHWND, IntPtr.Zero, 0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height, 0x0040);
                        return;
                    }
			}
			SetWindowPlacement(MyHWNDInt, ref wPlacement);			
		}

        public static void ShowWindowByHandle(IntPtr handle)
        {
            // Uses the fixed show command 5; the overload below passes any value.
            ShowWindow(handle, 5);
        }

        public static void ShowWindowByHandle(IntPtr handle, int how)
        {
            ShowWindow(handle, how);
        }

		public static bool IsProcessWindowMaximized(string processImage) 
		{
			Process[] processList = System.Diagnostics.Process.GetProcessesByName(processImage);
			if(processList.Length == 0) {
				return false;
			}
			IntPtr MyHWND 			= processList[0].MainWindowHandle;		
			int MyHWNDInt 			= MyHWND.ToInt32(); 
			WINDOWPLACEMENT wPlacement = new WINDOWPLACEMENT();
			wPlacement.length = Marshal.SizeOf(wPlacement);
			GetWindowPlacement(MyHWNDInt,ref wPlacement);
            // Only showCmd is checked; a missing process gives false.
            return wPlacement.showCmd == SW_SHOWMAXIMIZED;
		}

		public static IntPtr FindWindowByTitle(string title)
		{
			// A null class name matches any window class, so only the title is compared; no match
			// gives IntPtr.Zero.
			return FindWindow(null,title);
		}

		public static void SetForegroundWindowByHandle(IntPtr handle)
		{
			// The Boolean result of SetForegroundWindow is discarded.
			SetForegroundWindow(handle);			
		}
	}
}
