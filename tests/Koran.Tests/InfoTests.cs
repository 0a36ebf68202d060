/*
 * The info pages are shown in the main page's first frame; the test follows links there and checks
 * each page's marker element. An outside link goes to the system browser, set to the command true,
 * and leaves the frame on the info page. Clicking register twice keeps one popup, and after it
 * closes a new one opens.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class InfoTests
	{
		static HtmlDocument Frame(frmMain main)
		{
			return Program.Browser(main).Document.Window.Frames[0].Document;
		}

		static void Link(frmMain main, string href)
		{
			Program.ClickLink(Frame(main), href);
		}

		static frmPopup[] Popups()
		{
			return Application.OpenForms.OfType<frmPopup>().ToArray();
		}

		[Fact]
		public void InfoPages()
		{
			frmMain main = Program.FirstStart();
			main.MenuItem("mainItemInfo");
			Assert.NotNull(Frame(main).GetElementById("infoData"));
			Link(main, "about.html");
			Assert.Equal("1.0", Frame(main).GetElementById("aboutVersion").InnerText);
			Link(main, "info.html");
			Link(main, "help.html");
			Assert.NotNull(Frame(main).GetElementById("helpTopicBookmarks"));
			main.MenuItem("mainItemInfo");
			Link(main, "references.html?id=1");
			Assert.Contains("images/ref1.gif", Frame(main).GetElementById("refImage").InnerHtml);
			Link(main, "info.html");

			// The system's browser is the command "true" here.
			Environment.SetEnvironmentVariable("BROWSER", "true");
			Link(main, "http://www.example.org/");
			Assert.NotNull(Frame(main).GetElementById("infoData"));

			Link(main, "register.html");
			Link(main, "register.html");
			frmPopup popup = Popups().Single();
			Assert.Equal("Регистрация", popup.Text);
			popup.Close();
			Link(main, "register.html");
			Assert.Single(Popups());
			Assert.NotSame(popup, Popups()[0]);
			Popups()[0].Close();
		}
	}
}
