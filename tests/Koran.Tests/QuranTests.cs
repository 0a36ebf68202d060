/*
 * Lists the suras and walks sura pages with queries and keys, then checks which page holds an ayat
 * and what a sura page's HTML contains. Key calls the main window's private key handler directly,
 * and the other test files reuse it.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class QuranTests
	{
		/// <summary>Presses a key in the main window's browser, as the keyboard does.</summary>
		public static void Key(frmMain main, Keys key)
		{
			// The private handler is called with the browser as sender, in place of a real key
			// press.
			typeof(frmMain).GetMethod("browser_PreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(main, new object[] { Program.Browser(main), new PreviewKeyDownEventArgs(key) });
			Program.Pump();
		}

		static string[] Ayats(frmMain main)
		{
			return main.Element("tblSura").GetElementsByTagName("td").Cast<HtmlElement>()
				.Select(td => td.Id).Where(id => id != null && id.StartsWith("tdAyat")).ToArray();
		}

		[Fact]
		public void QuranListsSuras()
		{
			frmMain main = Program.FirstStart();
			main.MenuItem("mainItemQuran");
			Assert.Equal(new[] { "sura.html?sid=1", "sura.html?sid=2", "sura.html?sid=3" },
				main.Element("surasTOC").GetElementsByTagName("a").Cast<HtmlElement>()
					.Select(a => a.GetAttribute("href")).Where(h => h.StartsWith("sura.html")));
		}

		[Fact]
		public void SuraPagesAndKeys()
		{
			frmMain main = Program.FirstStart();
			main.Go("sura.html?sid=2");
			Assert.Equal(new[] { "tdAyat1", "tdAyat2", "tdAyat3", "tdAyat4" }, Ayats(main));
			Assert.Contains("suraHeaderText", main.Element("divSuraContents").InnerHtml);
			Assert.Equal("listActiveItem", main.Element("suraMenuElem2").GetAttribute("className"));
			Assert.Equal("mainActive", main.Element("mainItemQuran").GetAttribute("className"));

			main.Go("sura.html?sid=2&pagenum=2");
			// Sura 2 is split into two pages: ayats 1 to 4, then 5 to 7; only the first page has
			// the sura header.
			Assert.Equal(new[] { "tdAyat5", "tdAyat6", "tdAyat7" }, Ayats(main));
			Assert.DoesNotContain("suraHeaderText", main.Element("divSuraContents").InnerHtml);

			main.Go("sura.html?sid=1&scrollto=3");
			Assert.Equal("3", main.Element("cmbAyat").GetAttribute("value"));
			Assert.Equal("listActiveItem", main.Element("suraMenuElem1").GetAttribute("className"));
			Assert.Equal("listItem", main.Element("suraMenuElem2").GetAttribute("className"));
			Assert.DoesNotContain("suraHeaderText", main.Element("divSuraContents").InnerHtml);
			main.Go("sura.html?sid=2&scrollto=6");
			// scrollto=6 opens the page that holds ayat 6.
			Assert.Equal(new[] { "tdAyat5", "tdAyat6", "tdAyat7" }, Ayats(main));
			Assert.Equal("6", main.Element("cmbAyat").GetAttribute("value"));

			// Add on the last page of sura 2 moves to page 1 of sura 3.
			Key(main, Keys.Add);
			Assert.Equal("listActiveItem", main.Element("suraMenuElem3").GetAttribute("className"));
			Assert.Equal(new[] { "tdAyat1", "tdAyat2", "tdAyat3" }, Ayats(main));
			// Sura 3 is the last, so Add stays there.
			Key(main, Keys.Add);
			Assert.Equal("listActiveItem", main.Element("suraMenuElem3").GetAttribute("className"));
			Key(main, Keys.Subtract);
			Key(main, Keys.Subtract);
			// From sura 3 three Subtracts end at sura 1, since there is no sura before it.
			Key(main, Keys.Subtract);
			Assert.Equal("listActiveItem", main.Element("suraMenuElem1").GetAttribute("className"));
		}

		[Theory]
		[InlineData("4", "1")]
		[InlineData("5", "2")]
		[InlineData("8", "")]
		public void PageOfAyat(string aid, string page)
		{
			// Ayat 4 is on page 1 and 5 on page 2; ayat 8 is past the sura's seven ayats and gives
			// "".
			Assert.Equal(page, Suras.GetSuraPagenumByAyat("2", aid));
		}

		[Theory]
		[InlineData(null, "tdAyat4", "tdAyat5")]
		[InlineData("2", "tdAyat7", "tdAyat4")]
		public void SuraPageHoldsItsAyats(string pagenum, string shown, string hidden)
		{
			string html = Suras.GetSuraContentHtml("2", null, pagenum, false).Html;
			Assert.Contains("id=\"" + shown + "\"", html);
			Assert.DoesNotContain("id=\"" + hidden + "\"", html);
			// A null page number shows page 1, marked with the pageActive span.
			Assert.Contains("<span class=\"pageActive\">" + (pagenum ?? "1") + "</span>", html);
		}
	}
}
