using System;
using System.Diagnostics;
using System.IO;

namespace Koran
{
	public static class WinApi
	{
		/// <summary>
		/// Место на диске, содержащем путь; false, если его не удаётся прочитать.
		/// </summary>
		public static bool GetDiskFreeSpaceEx(string path, out ulong free, out ulong total, out ulong totalFree)
		{
			free = total = totalFree = 0;
			try
			{
				string full = Path.GetFullPath(path);
				DriveInfo drive = null;
				// диск с самой длинной корневой папкой, в которой лежит путь
				foreach (DriveInfo d in DriveInfo.GetDrives())
					if (full.StartsWith(d.RootDirectory.FullName) && (drive == null || d.RootDirectory.FullName.Length > drive.RootDirectory.FullName.Length))
						drive = d;
				free = (ulong)drive.AvailableFreeSpace;
				total = (ulong)drive.TotalSize;
				totalFree = (ulong)drive.TotalFreeSpace;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Открывает файл или ссылку программой системы. Mono здесь сам документы не открывает:
		/// это делает xdg-open.
		/// </summary>
		public static Process ShellExecute(ProcessStartInfo psi)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				psi = new ProcessStartInfo("xdg-open", "\"" + psi.FileName + "\"");
			return Process.Start(psi);
		}
	}
}
