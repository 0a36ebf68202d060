/*
 * Opens popups for comments, hadiths and an ayat, follows links inside them, and closes them with
 * keys. The same hadith twice gives one popup, and F1 on the search page opens help at the search
 * topic.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class PopupTests
	{
		static frmPopup[] Popups()
		{
			// Only visible popups count, so closed ones drop out.
			return Application.OpenForms.OfType<frmPopup>().Where(p => p.Visible).ToArray();
		}

		static frmPopup Popup(string title)
		{
			return Popups().Single(p => p.Text == title);
		}

		static string Text(string title)
		{
			return Popup(title).Element("divPopup").InnerText;
		}

		static void Press(Form form, Keys key)
		{
			form.GetType().GetMethod("browser_PreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(form, new object[] { Program.Browser(form), new PreviewKeyDownEventArgs(key) });
			for (int i = 0; i < 3; i++)
			{
				Thread.Sleep(100);
				Program.Pump();
			}
		}

		static void ClickLink(Form form, string href)
		{
			Program.ClickLink(Program.Browser(form).Document, href);
		}

		[Fact]
		public void PopupJob()
		{
			frmMain main = Program.FirstStart();
			foreach (string query in new[] { "cid=0002", "cid=0002-0002a", "hid=1&cid=1", "sid=2&aid=3", "hid=2", "hid=2" })
				main.Go("popup.html?" + query);
			Assert.Equal(5, Popups().Length);
			Assert.Contains("люди в дороге", Text("Комментарий 2"));
			Assert.Contains("Прямая дорога", Text("Комментарий 2-2a"));
			Assert.Contains("путь к добру", Text("Хадис 1, комментарий 1"));
			Assert.Contains("Они слышат", Text("Сура 2, стих 3"));
			Assert.Contains("источник света", Text("Хадис 2"));

			ClickLink(Popup("Комментарий 2-2a"), "popup.html?cid=0001");
			Assert.Contains("открывается книга", Text("Комментарий 1"));
			ClickLink(Popup("Комментарий 2"), "sura.html?sid=3");
			Assert.Equal("listActiveItem", main.Element("suraMenuElem3").GetAttribute("className"));

			// Back keeps the popup open, so five stay.
			Press(Popup("Комментарий 1"), Keys.Back);
			Assert.Equal(5, Popups().Length);
			// Escape in one popup leaves no popup visible at all.
			Press(Popup("Хадис 2"), Keys.Escape);
			Assert.Empty(Popups());

			main.MenuItem("mainItemSearch");
			Press(main, Keys.F1);
			frmPopup help = Popup("Помощь");
			Assert.NotNull(help.Element("helpTopicSearch"));
			QueryHelper helper = (QueryHelper)typeof(frmPopup).GetField("helper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(help);
			// The help popup reads its topic from the tid query value.
			Assert.Equal("helpTopicSearch", helper["tid"]);
			help.Close();
		}
	}
}
