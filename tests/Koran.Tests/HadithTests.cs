/*
 * Opens the hadith list, follows its first link and steps through the three hadiths with the
 * Prev/Next buttons and the +/- keys, checking that a step past either end keeps the hadith and
 * leaves that button disabled.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class HadithTests
	{
		static void Shown(frmMain main, string hid, string prev, string next)
		{
			Assert.Equal("listActiveItem", main.Element("hadithMenuElem" + hid).GetAttribute("className"));
			// Quotes are unified first, so the match holds whichever quote the HTML uses.
			Assert.Contains("hid=" + hid + "'", main.Element("divHadithData").InnerHtml.Replace('"', '\''));
			Assert.Equal("buttonNextPrev" + prev, main.Element("btnHadithPrev").GetAttribute("className"));
			Assert.Equal("buttonNextPrev" + next, main.Element("btnHadithNext").GetAttribute("className"));
		}

		[Fact]
		public void HadithsListAndMove()
		{
			frmMain main = Program.FirstStart();
			main.MenuItem("mainItemHadiths");
			HtmlElement[] links = main.Element("hadithsTOC").GetElementsByTagName("a").Cast<HtmlElement>().ToArray();
			Assert.Equal(new[] { "hadith.html?hid=1", "hadith.html?hid=2", "hadith.html?hid=3" }, links.Select(a => a.GetAttribute("href")));

			links[0].RaiseEvent("onclick");
			Program.Pump();
			Shown(main, "1", "Disabled", "Enabled");
			Program.Click(main, "btnHadithPrev");
			QuranTests.Key(main, Keys.Subtract);
			Shown(main, "1", "Disabled", "Enabled");
			QuranTests.Key(main, Keys.Add);
			Shown(main, "2", "Enabled", "Enabled");
			Program.Click(main, "btnHadithNext");
			Shown(main, "3", "Enabled", "Disabled");
			QuranTests.Key(main, Keys.Add);
			Program.Click(main, "btnHadithNext");
			Shown(main, "3", "Enabled", "Disabled");
			Program.Click(main, "btnHadithPrev");
			Shown(main, "2", "Enabled", "Enabled");
		}
	}
}
