/*
 * Tracks whether one sound folder is installed and mirrors that into a checkbox, a label and a tip
 * element of a WebBrowser page. UpdateState checks the disk and sets both CurrentState and
 * DefaultState, and SyncState later reads the checkbox and marks the label and tip as a pending
 * add or remove when the two differ. StateChanged reports such a pending change, and Remove
 * deletes the folder.
 */
using System.IO;
using System.Windows.Forms;

namespace Koran
{
	public class SoundDir
	{
		private static string SoundAddTip = "Файлы будут добавлены после нажатия кнопки \"Применить\"";
		private static string SoundRemoveTip = "Файлы будут удалены после нажатия кнопки \"Применить\"";
		
		public string DirName;
		public string FileName;
		private int TotalFiles;
		public long TotalSize;
		private string CheckboxId;
		private string LabelId;
		private string TipId;
		public bool CurrentState;
		public bool DefaultState;
		
		/// <summary>
		/// size is taken in megabytes and stored in bytes, so 5 becomes 5242880; the label and tip
		/// ids are the checkbox id plus "Label" and "Tip".
		/// </summary>
		public SoundDir(string dir, string file, int files, long size, string id)
		{
			DirName = dir;
			FileName = file;
			TotalFiles = files;
			TotalSize = size * 1024 * 1024;
			CheckboxId = id;
			LabelId = CheckboxId + "Label";
			TipId = CheckboxId + "Tip";
		}
		
		/// <summary>
		/// Resets the attributes of the top-level files to Normal before deleting the folder
		/// recursively. Any exception returns false, and a folder that does not exist counts as
		/// success.
		/// </summary>
		public bool Remove(string path)
		{
			path = Path.Combine(path, DirName);
			if (Directory.Exists(path))
			{
				try {
					string[] files = Directory.GetFiles(path);
					foreach(string s in files)
					{
						File.SetAttributes(s, FileAttributes.Normal);
					}
					Directory.Delete(path, true);
				}
				catch {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Counts as installed only when the folder exists, holds FileName, and has at least
		/// TotalFiles top-level files.
		/// </summary>
		public bool TestState(string path)
		{
			path = Path.Combine(path, DirName);
			return (Directory.Exists(path) &&
			        File.Exists(Path.Combine(path, FileName)) &&
			        Directory.GetFiles(path).Length >= TotalFiles);
		}
		
		public void UpdateState(string path, WebBrowser browser)
		{
			HtmlElement cb = browser.Document.GetElementById(CheckboxId);
			HtmlElement lb = browser.Document.GetElementById(LabelId);
			HtmlElement tp = browser.Document.GetElementById(TipId);
			CurrentState = DefaultState = TestState(path);
			cb.SetAttribute("checked", DefaultState ? "checked" : "");
			lb.SetAttribute("className", "");
			tp.SetAttribute("className", "");
			tp.SetAttribute("title", "");
		}

		public void SyncState(WebBrowser browser)
		{
			HtmlElement cb = browser.Document.GetElementById(CheckboxId);
			HtmlElement lb = browser.Document.GetElementById(LabelId);
			HtmlElement tp = browser.Document.GetElementById(TipId);
			// The checkbox reports its checked attribute as the string "True".
			CurrentState = cb.GetAttribute("checked") == "True";
			if (CurrentState != DefaultState)
			{
				if (CurrentState)
				{
					lb.SetAttribute("className", "serviceSoundAdd");
					tp.SetAttribute("className", "serviceTip");
					tp.SetAttribute("title", SoundAddTip);
				}
				else
				{
					lb.SetAttribute("className", "serviceSoundRemove");
					tp.SetAttribute("className", "serviceTip");
					tp.SetAttribute("title", SoundRemoveTip);
				}
			} else
			{
				lb.SetAttribute("className", "");
				tp.SetAttribute("className", "");
				tp.SetAttribute("title", "");
			}
		}
		
		public bool StateChanged
		{
			get { return (CurrentState != DefaultState); }
		}
	}
}
