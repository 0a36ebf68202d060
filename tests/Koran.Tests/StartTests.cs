/*
 * Runs a first start, changes some settings, closes the window and checks the registry, then
 * starts again and checks that the window bounds, page, font and bookmarks come back as stored.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Koran.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartStoresAndRestoresSettings()
		{
			frmMain main = Program.FirstStart();
			Assert.True(main.Ready);
			Assert.Equal("mainActive", main.Element("mainItemService").GetAttribute("className"));
			Program.Click(main, "serviceLargeFont");
			Program.Click(main, "mainButtonBookmarks");
			// The bounds are set in the normal state, so these are the values that get stored.
			main.WindowState = FormWindowState.Normal;
			main.Bounds = new Rectangle(10, 20, 900, 500);
			main.Close();
			// Pumping lets the close finish before the registry is read.
			Program.Pump();

			RegistryKey key = Registry.CurrentUser.OpenSubKey(frmMain.RegProgramKey);
			Assert.Equal(new object[] { "10", "20", "900", "500", "0", "2", "1" },
				new[] { "WindowX", "WindowY", "WindowWidth", "WindowHeight", "WindowState", "FontSize", "ShowBookmarks" }.Select(n => key.GetValue(n)));
			key.Close();

			main = Program.Start();
			Assert.Equal(new Rectangle(10, 20, 900, 500), main.Bounds);
			// The second start opens on the Quran page, not on Service as the first start did.
			Assert.Equal("mainActive", main.Element("mainItemQuran").GetAttribute("className"));
			Assert.Equal("large.css", main.Element("linkCSS").GetAttribute("href"));
			Assert.True(Application.OpenForms.OfType<frmBookmarks>().Single().IsOpened());
		}
	}
}
