using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Alnenix.Utilities
{
	public class DirectoryUtils
	{
		private string _FullPath = "";

		public DirectoryUtils(string fullPath)
		{
			if (!Directory.Exists(fullPath))
			{
				throw new IOException(string.Format("Directory [{0}] does not exist", fullPath));
			}

			_FullPath = fullPath;
		}

		static public long GetSize(string directoryPath, bool lookInSubfolders)
		{
			string[] files = Directory.GetFiles(directoryPath, "*.*");
			long totalsize = 0;
			FileInfo info;
			foreach (string f in files)
			{
				info = new FileInfo(f);
				totalsize += info.Length;
			}

			if (lookInSubfolders)
			{
				string[] dirs = Directory.GetDirectories(directoryPath, "*.*");
				foreach (string d in dirs)
				{
					totalsize += GetSize(d, lookInSubfolders);
				}
			}

			return totalsize;
		}

		public bool IsEmpty()
		{
			return (Directory.GetDirectories(_FullPath).Length + Directory.GetFiles(_FullPath).Length) == 0;
		}

		static public bool IsEmpty(string directoryPath)
		{
			return (Directory.GetDirectories(directoryPath).Length + Directory.GetFiles(directoryPath).Length) == 0;
		}

		static public void DeleteContents(string directoryPath)
		{
			if (!Directory.Exists(directoryPath))
			{
				return;
			}

			//http://www.eggheadcafe.com/software/aspnet/34078200/how-to-delete-a-direc.aspx
			ResetAttributesInTree(directoryPath);

			string[] files = Directory.GetFiles(directoryPath, "*.*");
			foreach (string f in files)
			{
				File.Delete(f);
			}

			string[] dirs = Directory.GetDirectories(directoryPath, "*.*");
			DirectoryInfo info;
			foreach (string d in dirs)
			{
				info = new DirectoryInfo(d);
				if ((info.Attributes & FileAttributes.System) == 0)
				{
					try
					{
						Directory.Delete(d, true);
					}
					catch (UnauthorizedAccessException)
					{
						continue;
					}
				}
			}
		}

		static private void ResetAttributesInTree(string dirPath)
		{
			string[] files = Directory.GetFiles(dirPath);
			foreach (string f in files)
			{
				File.SetAttributes(f, FileAttributes.Normal);
			}

			string[] dirs = Directory.GetDirectories(dirPath);
			DirectoryInfo info;
			foreach (string d in dirs)
			{
				info = new DirectoryInfo(d);
				if ((info.Attributes & FileAttributes.System) == 0)
				{
					ResetAttributesInTree(d);
				}
			}
		}

		static public string GetLastDirectoryNameFromPath(string path)
		{
			string trimmedPath = path.TrimEnd(Path.DirectorySeparatorChar);
			int i = trimmedPath.LastIndexOf('\\');
			if (i < 0)
				return "";

			return trimmedPath.Substring(i + 1, trimmedPath.Length - i - 1);
		}

		static public string GetParentPath(string path)
		{
			string trimmedPath = path.TrimEnd(Path.DirectorySeparatorChar);
			string parentPath = trimmedPath;
			int i;
			i = trimmedPath.LastIndexOf(Path.DirectorySeparatorChar);
			if (i > 0)
				parentPath = trimmedPath.Substring(0, i);

			// If the new path is the root path, it must have a separator on the end.
			//
			if (parentPath.EndsWith(Path.VolumeSeparatorChar.ToString()))
			{
				parentPath += Path.DirectorySeparatorChar;
			}

			return parentPath;
		}


		static public string FilenameFromTitle(string name)
		{
			string filename = name.Trim();
			filename = filename.Replace(" ", "-").ToLower();
			filename = Regex.Replace(filename, @"[^a-z0-9\-]", "");
			if (filename.IndexOf("--") > -1)
			{
				while (filename.IndexOf("--") > -1)
					filename = filename.Replace("--", "-");
			}

			if (filename.Length > 255)
			{
				filename = filename.Substring(0, 254);
			}
			char[] trimChars = new char[] { '-', '.' };
			filename = filename.TrimStart(trimChars);
			filename = filename.TrimEnd(trimChars);
			return filename;
		}

		static public string SuggestUniqueSiblingPath(string path)
		{
			if (!Directory.Exists(path))
			{
				return path;
			}

			string parentPath = GetParentPath(path);
			if (!Directory.Exists(parentPath))
			{
				throw new ArgumentException("The path passed must have correct root. Only last folder in path may not exist.");
			}

			int i = 0;
			string newPath = "";
			string justFolder = GetLastDirectoryNameFromPath(path);
			do
			{
				i++;
				newPath = Path.Combine(parentPath, string.Format("{0} ({1})", justFolder, i));
			} while (Directory.Exists(newPath));

			return newPath;

		}

		static public bool IsOpticalDrivePath(string path)
		{
			string drive = path.Substring(0, 1);
			bool isCD = false;
			try
			{
				DriveInfo di = new DriveInfo(drive);
				isCD = (di.DriveType == DriveType.CDRom);
			}
			catch { }
			return isCD;
		}
	}
}
