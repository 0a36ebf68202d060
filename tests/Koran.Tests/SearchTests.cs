/*
 * Runs searches through the search page and checks the results footer, the highlighted word and
 * the result list. Found runs the page's own search helpers on one main window kept across cases,
 * to count results for a word with and without its forms, and for several words together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class SearchTests
	{
		static string Footer(frmMain main)
		{
			// The footer pads with no-break spaces, so they become plain ones before matching.
			return main.Element("tdSearchResultInfo").InnerText.Replace('\u00a0', ' ');
		}

		static string Highlighted(frmMain main)
		{
			return main.Element("searchData").GetElementsByTagName("span").Cast<HtmlElement>()
				.Single(span => span.GetAttribute("className") == "searchHighlight").InnerText;
		}

		[Fact]
		public void SearchJob()
		{
			frmMain main = Program.FirstStart();
			main.MenuItem("mainItemSearch");
			main.Element("txtSearchTerm").SetAttribute("value", " ");
			List<string> messages = new List<string>();
			Program.Answer(Program.Press("OK", messages));
			Program.Click(main, "btnSearchFind");
			Assert.Equal(new[] { "Напечатайте слова, которые вы хотите найти" }, messages);

			main.Element("txtSearchTerm").SetAttribute("value", "вода");
			main.Element("cmbSearchTarget").SetAttribute("value", "0");
			main.Element("chkSearchForms").SetAttribute("checked", "checked");
			Program.Click(main, "btnSearchFind");
			// The double space before the total is part of the footer text.
			Assert.StartsWith("Просмотр результатов поиска: 1 из  3 ", Footer(main));
			Assert.Equal("Вода", Highlighted(main));
			Assert.Equal("listActiveItem", main.Element("searchMenuElem1").GetAttribute("className"));
			Assert.NotNull(main.Element("searchMenuElem3"));
			Program.Click(main, "btnSearchNext");
			Assert.StartsWith("Просмотр результатов поиска: 2 из", Footer(main));
			Assert.Equal("воду", Highlighted(main));
			Program.Click(main, "btnSearchPrev");
			Assert.StartsWith("Просмотр результатов поиска: 1 из", Footer(main));
			// rid picks the result by its number.
			main.Go("search.html?rid=3");
			Assert.StartsWith("Просмотр результатов поиска: 3 из", Footer(main));
			Assert.Equal("listActiveItem", main.Element("searchMenuElem3").GetAttribute("className"));

			main.Go("search.html?term=свет&target=4&forms=0");
			Assert.StartsWith("Просмотр результатов поиска: 1 из  3 ", Footer(main));
			// The checkbox's checked value reads as the string "False".
			Assert.Equal("False", main.Element("chkSearchForms").GetAttribute("checked"));
			main.Go("search.html?term=молоко&target=4&forms=1");
			Assert.StartsWith("Ничего не найдено", main.Element("tdSearchInfo").InnerText);
		}

		/// <summary>
		/// Shared by the Found cases; a FirstStart in another test disposes it, and the next call
		/// then starts a new one.
		/// </summary>
		static frmMain main;

		/// <summary>Runs a search as the page does and counts the results list's items.</summary>
		static int Found(string term, SearchTarget target, bool forms)
		{
			if (main == null || main.IsDisposed)
			{
				main = Program.FirstStart();
				main.MenuItem("mainItemSearch");
			}
			WebBrowser browser = Program.Browser(main);
			SearchHelper.LoadState(browser, term, target, forms);
			SearchHelper.Search(browser);
			// Results are counted as occurrences of "searchMenuElem" in the list's HTML.
			return Regex.Matches(SearchHelper.GetResultsListHtml(), "searchMenuElem").Count;
		}

		[Theory]
		[InlineData("пещера", SearchTarget.Quran, 1, 2)]
		[InlineData("вода", SearchTarget.Quran, 1, 3)]
		[InlineData("слово", SearchTarget.QuranComments, 1, 2)]
		[InlineData("знание", SearchTarget.Hadiths, 1, 2)]
		[InlineData("путь", SearchTarget.HadithsComments, 1, 2)]
		[InlineData("Свёт", SearchTarget.All, 3, 5)]
		public void SearchFindsWordAndItsForms(string term, SearchTarget target, int without, int with)
		{
			Assert.Equal(without, Found(term, target, false));
			Assert.Equal(with, Found(term, target, true));
		}

		[Fact]
		public void SearchJoinsWordsWithAnd()
		{
			// Words are joined with AND: "вода свет" has no result that holds both, even though
			// each word alone is found.
			Assert.Equal(0, Found("вода свет", SearchTarget.All, true));
			Assert.Equal(0, Found("молитва свет", SearchTarget.Hadiths, false));
			Assert.Equal(1, Found("молитва свет", SearchTarget.Hadiths, true));
			Assert.Equal(0, Found("молоко молитва", SearchTarget.All, true));
			Assert.Equal(1, Found("учёба путь", SearchTarget.HadithsComments, true));
		}
	}
}
