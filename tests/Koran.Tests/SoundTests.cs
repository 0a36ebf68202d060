/*
 * Plays ayats and suras through the main window against temporary sound folders. Clicking an ayat
 * highlights it while its file plays, and a missing file raises a message. Sura playlists and
 * links go to xdg-open, which Opened replaces with a shell script that logs its argument. Wait
 * pumps window messages, so timers and the page can act while a test waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class SoundTests
	{
		/// <summary>A new folder holding these (empty) files.</summary>
		static string Folder(params string[] files)
		{
			// The folder gets a random name under the temp folder, and any subfolders in the file
			// paths are created before their files.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			foreach (string file in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
				File.WriteAllText(Path.Combine(dir, file), "");
			}
			return dir;
		}

		static void Wait(int ms)
		{
			// Sleeps in 20 ms steps and pumps messages between them, so the UI keeps running while
			// the test waits.
			for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
				Application.DoEvents();
		}

		/// <summary>Does act with a fake xdg-open first in PATH; returns what was handed to it.</summary>
		static string Opened(Action act)
		{
			string bin = Folder(), log = Path.Combine(bin, "log"), path = Environment.GetEnvironmentVariable("PATH");
			// The script writes log.tmp and then renames it, so the log only appears once it is
			// complete and the poll below does not read a half-written file.
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + log + ".tmp && mv " + log + ".tmp " + log + "\n");
			Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
			// The fake folder goes first in the colon-separated PATH, and the finally block
			// restores the old value.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try
			{
				act();
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			// The log may appear after act returns, so it is polled up to 100 times at 50 ms each,
			// about five seconds.
			for (int i = 0; i < 100 && !File.Exists(log); i++)
				Wait(50);
			return File.ReadAllText(log).Trim();
		}

		static void ClickAyat(frmMain main, string id)
		{
			// The click handler sits on the ayat element's parent, so the event is raised there
			// and the message queue is then pumped.
			main.Element(id).Parent.RaiseEvent("onclick");
			Program.Pump();
		}

		[Fact]
		public void SoundJob()
		{
			frmMain main = Program.FirstStart();
			string dir = frmMain.SoundPath = Folder(@"Arabic ayats/002_005.mp3", "Russian suras/Koran.m3u", "Arabic suras/Quran.m3u");
			main.Go("sura.html?sid=2&scrollto=5");
			ClickAyat(main, "002_005");
			// The ayat is highlighted while it plays, and after a second of waiting the highlight
			// is cleared.
			Assert.Equal("background-color:#ffc712", main.Element("002_005").Style);
			Wait(1000);
			Assert.True(string.IsNullOrEmpty(main.Element("002_005").Style));

			Assert.Equal(Path.Combine(dir, "Russian suras", "Koran.m3u"), Opened(() => Program.Click(main, "mainButtonPlay")));
			Assert.Equal(Path.Combine(dir, "Arabic suras", "Quran.m3u"), Opened(() => Program.Click(main, "mainButtonPlayArab")));

			List<string> messages = new List<string>();
			Program.Answer(Program.Press("OK", messages));
			// There is no file for 002_006 in the folder, so the click brings up the not-found
			// message.
			ClickAyat(main, "002_006");
			Assert.StartsWith("Не найдены звуковые файлы.", messages.Single());
		}

		/// <summary>
		/// Sura numbers are padded to three digits, and the Arab prefix picks the Arabic folder:
		/// 2.mp3 opens Russian suras/002.mp3, and Arab12.mp3 opens Arabic suras/012.mp3.
		/// </summary>
		[Theory]
		[InlineData("2.mp3", "Russian suras/002.mp3")]
		[InlineData("Arab12.mp3", "Arabic suras/012.mp3")]
		public void SuraFileNamesArePadded(string link, string file)
		{
			frmMain main = Program.FirstStart();
			string dir = frmMain.SoundPath = Folder(file);
			Assert.Equal(Path.Combine(dir, file), Opened(() => main.Go(link)));
		}

		[Fact]
		public void CurrentFolderIsTheFallback()
		{
			frmMain main = Program.FirstStart();
			frmMain.SoundPath = Folder();
			main.Go("sura.html?sid=2&scrollto=5");
			// The sound folder is empty, so the file can only be found in the current directory,
			// which is restored afterwards.
			Directory.SetCurrentDirectory(Folder(@"Arabic ayats/002_005.mp3"));
			try
			{
				ClickAyat(main, "002_005");
			}
			finally
			{
				Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			}
			Assert.Equal("background-color:#ffc712", main.Element("002_005").Style);
			Wait(1000); // let it end before the window goes
		}
	}
}
