/*
 * Drives the main window's Service section through its page elements and checks the effects on
 * disk, on the static sound settings and in the registry. Each test builds its own sound folders
 * under one temporary root, which the static constructor clears once per run, and MakeSet fills a
 * folder so SoundDir.TestState counts the set as present. Dialogs are answered before the click
 * that raises them: Program.Answer gets the answers in the order the dialogs are expected, and
 * ChooseFolder sets the path inside Mono's folder dialog by reflection. Tests that change the
 * current directory or a static size restore it in a finally block, because later tests share
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Koran.Tests
{
	public class ServiceTests
	{
		/// <summary>
		/// Flags for the private instance fields read in ChooseFolder and in ServiceJob's font
		/// check.
		/// </summary>
		static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		// Outside HOME: Mono's folder dialog would select a folder under HOME in its tree, over the chosen path.
		static readonly string Root = Path.Combine(Path.GetTempPath(), "koran-service-tests");

		/// <summary>
		/// Runs once, before the first test of the class, so folders left by an earlier run cannot
		/// count toward this run's checks or block them.
		/// </summary>
		static ServiceTests()
		{
			if (Directory.Exists(Root))
				Directory.Delete(Root, true);
		}

		static string TempDir()
		{
			// A GUID in "N" form (32 hex digits, no dashes) gives each test a folder of its own
			// under Root, so tests do not see each other's sets.
			return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
		}

		/// <summary>A sound set's folder under path, with its marker file and enough files to count as installed.</summary>
		static void MakeSet(string path, SoundDir sd, int files)
		{
			string dir = Path.Combine(path, sd.DirName);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, sd.FileName), "");
			// The marker counts as the first file, so files = 115 writes the marker plus 1.mp3 to
			// 114.mp3, which makes 115 files in all.
			for (int i = 1; i < files; i++)
				File.WriteAllText(Path.Combine(dir, i + ".mp3"), "");
		}

		/// <summary>An answer that chooses a folder in Mono's folder dialog, then presses OK.</summary>
		static Action<Form> ChooseFolder(string path)
		{
			return delegate(Form dialog)
			{
				// The dialog form's private owner field holds the folder dialog, and setting its
				// private selectedPath before OK makes the dialog return this path.
				object fbd = dialog.GetType().GetField("owner", Private).GetValue(dialog);
				fbd.GetType().GetField("selectedPath", Private).SetValue(fbd, path);
				Program.Press("OK")(dialog);
			};
		}

		/// <summary>The first start, with the sound folder at path and the Service section opened again.</summary>
		static frmMain Service(string path)
		{
			frmMain main = Program.FirstStart();
			// SoundPath is set before the menu item is clicked, so the section is built with this
			// folder.
			frmMain.SoundPath = path;
			main.MenuItem("mainItemService");
			return main;
		}

		[Fact]
		public void ServiceJob()
		{
			frmMain main = Program.FirstStart();
			string temp = TempDir();
			string old = Path.Combine(temp, "Old");
			frmMain.SoundPath = old;
			MakeSet(old, frmMain.SoundSurasDir, 115);
			main.MenuItem("mainItemService");

			Program.Click(main, "serviceLargeFont");
			Assert.Equal("large.css", main.Element("linkCSS").GetAttribute("href"));
			// The bookmarks tree is reached through private fields because the large-font switch
			// also changes its font, which is checked next.
			object bookmarks = typeof(frmMain).GetField("Bookmarks", Private).GetValue(main);
			TreeView tree = (TreeView)bookmarks.GetType().GetField("Tree", Private).GetValue(bookmarks);
			Assert.Equal(19, tree.Font.Size);
			Program.Click(main, "serviceShowHead");
			Assert.Contains("empty.gif", main.Element("tdMainTop").InnerHtml);
			Program.Click(main, "serviceShowList");
			Program.Click(main, "serviceUseWMP");
			// Only a fixed word of the free-space readout is checked, because the number depends
			// on the machine.
			Assert.Contains("свободно", main.Element("serviceFreeSpace").InnerText);

			// a new folder: the set is moved into …/New/Koran and the old folder deleted
			List<string> messages = new List<string>();
			// Only New is created here, and the Koran folder under it is expected to come from the
			// program.
			Directory.CreateDirectory(Path.Combine(temp, "New"));
			// The answers go to three dialogs in turn: the folder dialog, then Yes to copying the
			// previous set and Yes to deleting the previous folder, with both message texts
			// recorded.
			Program.Answer(ChooseFolder(Path.Combine(temp, "New")), Program.Press("Yes", messages), Program.Press("Yes", messages));
			Program.Click(main, "btnSoundPath");
			string path = Path.Combine(temp, "New", "Koran");
			Assert.Equal(new[] { frmMain.SoundCopyPrevious, frmMain.SoundDeletePrevious }, messages);
			Assert.Equal(path, frmMain.SoundPath);
			Assert.Equal(path, main.Element("serviceSoundPath").GetAttribute("value"));
			Assert.True(frmMain.SoundSurasDir.TestState(path));
			Assert.False(Directory.Exists(old));

			// the Arabic suras checked are copied from the current folder, the Russian ones unchecked removed
			string source = TempDir();
			MakeSet(source, frmMain.SoundArabSurasDir, 115);
			// Sets are copied from the current directory, so it points at source while the copy
			// runs, and the finally block restores it for the other tests.
			Directory.SetCurrentDirectory(source);
			try
			{
				// Checking Arabic suras asks for them to be added, unchecking the installed
				// Russian suras asks for their removal, and btnSoundCopy applies both.
				Program.Click(main, "serviceSoundArabSuras");
				Program.Click(main, "serviceSoundSuras");
				Program.Click(main, "btnSoundCopy");
			}
			finally
			{
				Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			}
			Assert.True(frmMain.SoundArabSurasDir.TestState(path));
			// The source still holds its set, because the set is copied, not moved.
			Assert.True(frmMain.SoundArabSurasDir.TestState(source));
			Assert.False(Directory.Exists(Path.Combine(path, frmMain.SoundSurasDir.DirName)));
			Assert.Equal("True", main.Element("serviceSoundArabSuras").GetAttribute("checked"));

			// Closing the form writes the settings. The registry holds them as strings, and the
			// expected values follow the large font and the three toggles clicked above.
			main.Close();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(frmMain.RegProgramKey);
			Assert.Equal(new object[] { "2", "0", "0", "1" },
				new[] { frmMain.RegFontSize, frmMain.RegShowHead, frmMain.RegShowList, frmMain.RegUseWMP }.Select(n => key.GetValue(n)).ToArray());
		}

		[Fact]
		public void SoundDirCountsMarkerAndFiles()
		{
			string temp = TempDir();
			SoundDir sd = new SoundDir("Set", "set.m3u", 3, 1, "serviceSoundSuras");
			// Removing a folder that does not exist still returns true.
			Assert.True(sd.Remove(temp));
			Assert.False(sd.TestState(temp));
			// A set with another marker name puts three files in Set but no set.m3u, so TestState
			// stays false.
			MakeSet(temp, new SoundDir("Set", "other.m3u", 0, 0, ""), 3);
			Assert.False(sd.TestState(temp));
			File.WriteAllText(Path.Combine(temp, "Set", "set.m3u"), "");
			Assert.True(sd.TestState(temp));
			// Set now holds four files (other.m3u, 1.mp3, 2.mp3 and set.m3u): the SoundDir built
			// with 3 passed, and the one built with 5 fails.
			Assert.False(new SoundDir("Set", "set.m3u", 5, 1, "").TestState(temp));
			// A read-only file must not stop Remove from deleting the folder.
			File.SetAttributes(Path.Combine(temp, "Set", "set.m3u"), FileAttributes.ReadOnly);
			Assert.True(sd.Remove(temp));
			Assert.False(Directory.Exists(Path.Combine(temp, "Set")));
		}

		[Fact]
		public void SoundCheckboxMarksPendingChange()
		{
			string temp = TempDir();
			MakeSet(temp, frmMain.SoundSurasDir, 115);
			frmMain main = Service(temp);
			Assert.Equal("True", main.Element("serviceSoundSuras").GetAttribute("checked"));
			Assert.Equal("False", main.Element("serviceSoundArabSuras").GetAttribute("checked"));

			// Checking a set that is absent marks its label for adding and puts an explanation in
			// its tip.
			Program.Click(main, "serviceSoundArabSuras");
			Assert.Equal("serviceSoundAdd", main.Element("serviceSoundArabSurasLabel").GetAttribute("className"));
			Assert.Contains("добавлены", main.Element("serviceSoundArabSurasTip").GetAttribute("title"));
			// Unchecking the installed set marks it for removal, and with a change pending the
			// apply button becomes enabled.
			Program.Click(main, "serviceSoundSuras");
			Assert.Equal("serviceSoundRemove", main.Element("serviceSoundSurasLabel").GetAttribute("className"));
			Assert.Equal("serviceSoundButtonEnabled", main.Element("btnSoundCopy").GetAttribute("className"));

			// Undoing both clicks clears every mark and disables the button again, since nothing
			// is pending.
			Program.Click(main, "serviceSoundArabSuras");
			Program.Click(main, "serviceSoundSuras");
			Assert.Equal("", main.Element("serviceSoundSurasLabel").GetAttribute("className"));
			Assert.Equal("", main.Element("serviceSoundArabSurasTip").GetAttribute("title"));
			Assert.Equal("serviceSoundButtonDisabled", main.Element("btnSoundCopy").GetAttribute("className"));
		}

		[Theory]
		[InlineData("Yes", "No")]
		[InlineData("No", "Yes")]
		public void NewSoundFolderCopiesOrDropsOldSets(string copy, string delete)
		{
			string temp = TempDir();
			string old = Path.Combine(temp, "Old");
			MakeSet(old, frmMain.SoundSurasDir, 115);
			frmMain main = Service(old);
			// copy answers the question about copying the old sets, and delete answers the one
			// about deleting the old folder.
			Program.Answer(ChooseFolder(temp), Program.Press(copy), Program.Press(delete));
			Program.Click(main, "btnSoundPath");
			// The program adds Koran under the chosen folder.
			Assert.Equal(Path.Combine(temp, "Koran"), frmMain.SoundPath);
			Assert.Equal(copy == "Yes", frmMain.SoundSurasDir.TestState(frmMain.SoundPath));
			Assert.Equal(delete == "No", frmMain.SoundSurasDir.TestState(old));
			Assert.Equal(delete == "No", Directory.Exists(old));
		}

		[Fact]
		public void NewSoundFolderKeepsKoranAndReportsFailure()
		{
			string temp = TempDir();
			frmMain main = Service(Path.Combine(temp, "Old"));
			string koran = Path.Combine(temp, "New", "Koran");
			Directory.CreateDirectory(koran);
			// A chosen folder that is already named Koran is used as it is, without another Koran
			// inside it.
			Program.Answer(ChooseFolder(koran));
			Program.Click(main, "btnSoundPath");
			Assert.Equal(koran, frmMain.SoundPath);
			Assert.False(Directory.Exists(Path.Combine(temp, "Old")));

			// A plain file named Koran in temp stops the program from creating the folder
			// temp/Koran, so the only dialog is the error, answered with OK.
			File.WriteAllText(Path.Combine(temp, "Koran"), "");
			List<string> messages = new List<string>();
			Program.Answer(ChooseFolder(temp), Program.Press("OK", messages));
			Program.Click(main, "btnSoundPath");
			Assert.StartsWith(frmMain.DirCreateError, messages.Single());
			// After the failure, the previous folder stays in use.
			Assert.Equal(koran, frmMain.SoundPath);
		}

		[Fact]
		public void ApplyWarnsOfSpaceAndMissingSource()
		{
			string temp = TempDir();
			frmMain main = Service(temp);
			Program.Click(main, "serviceSoundArabAyats");
			List<string> messages = new List<string>();
			long size = frmMain.SoundArabAyatsDir.TotalSize;
			// A size no disk can hold forces the free-space error. TotalSize is static, so the
			// finally block puts it back for later tests.
			frmMain.SoundArabAyatsDir.TotalSize = long.MaxValue;
			Program.Answer(Program.Press("OK", messages));
			try
			{
				Program.Click(main, "btnSoundCopy");
			}
			finally
			{
				frmMain.SoundArabAyatsDir.TotalSize = size;
			}
			// With the real size the space check passes, but the copy finds no source set, so the
			// second message asks for the program disk.
			Program.Answer(Program.Press("OK", messages));
			Program.Click(main, "btnSoundCopy");
			Assert.Equal(new[] { frmMain.SoundFreeSpaceError, frmMain.InsertProgramDisk }, messages);
			// Neither failed attempt leaves a folder behind, and the change stays pending.
			Assert.Empty(Directory.GetDirectories(temp));
			Assert.Equal("serviceSoundButtonEnabled", main.Element("btnSoundCopy").GetAttribute("className"));
		}
	}
}
