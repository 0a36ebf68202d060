/*
 * Runs a word search over five data sets (sura titles, ayats, Quran comments, hadiths and hadith
 * comments) from a search form shown in a WebBrowser page, and lets the UI step through the hits
 * one at a time. Search reads the form fields into static state and builds the word-form list with
 * MakeForms through Morphology. It passes that list to each selected data set's Search and sums
 * their found counts into one flat, zero-based result numbering. GetCurrentResultHtml and
 * GetResultsListHtml map a flat index back to a set by subtracting each set's found count in a
 * fixed order, and they highlight matching words through HighlightHtml and MatchReplace. All state
 * is static and shared, so navigation and rendering only make sense after Search has run.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Koran
{
	public class SearchHelper
	{
		#region Private vars
		/// <summary>
		/// Form state: SaveState fills these fields from the page and LoadState writes them back;
		/// _browser is set on each Search call.
		/// </summary>
		private static string _term = "";
		private static SearchTarget _target = SearchTarget.All;
		private static bool _forms = true;
		private static WebBrowser _browser = null;

		private static SearchSurasData SurasData = new SearchSurasData();
		
		private static SearchAyatsData AyatsData = new SearchAyatsData();

		private static SearchKoranCommentsData KoranCommentsData = new SearchKoranCommentsData();
		
		private static SearchHadithsData HadithsData = new SearchHadithsData();
		
		private static SearchHadithsCommentsData HadithsCommentsData = new SearchHadithsCommentsData();
		
		/// <summary>
		/// Holds one SearchForm per pair of query word and morphology entry; MakeForms rebuilds it,
		/// and both the data sets' Search and MatchReplace read it.
		/// </summary>
		private static ArrayList FormsList = new ArrayList();

		/// <summary>
		/// Zero-based position of the current result; the navigation members keep it within
		/// 0.._found-1.
		/// </summary>
		private static int _index = 0;
		
		private static int _found = 0;

		/// <summary>
		/// Snapshot of the last search that found something, used by ResultStringFooter; a search
		/// that finds nothing leaves these values unchanged.
		/// </summary>
		private static string bookmarkTerm;

		private static int bookmarkTarget;

		private static int bookmarkForms;
		#endregion

		public static WebBrowser Browser
		{
			get { return _browser; }
		}
		
		/// <summary>
		/// Normalises text so query words and document words compare equal: it folds Ё/ё to Е/е,
		/// drops apostrophe, backtick and tilde, and uppercases, so "ёж`" becomes "ЕЖ".
		/// </summary>
		public static string ReplaceTextSpecialChars(string str)
		{
			str = str.Replace('Ё', 'Е');
			str = str.Replace('ё', 'е');
			str = str.Replace("'", "");
			str = str.Replace("`", "");
			str = str.Replace("~", "");
			str = str.ToUpper();
			return str;
		}

		/// <summary>
		/// Turns two numeric character references into backtick and tilde, which
		/// ReplaceTextSpecialChars then removes, so marked-up words still match the query.
		/// </summary>
		public static string ReplaceHtmlSpecialChars(string str)
		{
            str = str.Replace("&#769;", "`");
			str = str.Replace("&#772;", "~");
			return str;
		}

		public static void SaveState(WebBrowser browser)
		{
			_term = browser.Document.GetElementById("txtSearchTerm").GetAttribute("value").Trim();
			// The combo value is parsed as an integer and cast to SearchTarget; a non-numeric
			// value makes int.Parse throw.
			_target = (SearchTarget)(int.Parse(browser.Document.GetElementById("cmbSearchTarget").GetAttribute("value")));
			// The WebBrowser reports the checked attribute as the string "True", so that string is
			// what is compared.
			_forms = browser.Document.GetElementById("chkSearchForms").GetAttribute("checked") == "True";
		}
		
		public static void LoadState(WebBrowser browser)
		{
			browser.Document.GetElementById("txtSearchTerm").SetAttribute("value", _term);
			browser.Document.GetElementById("cmbSearchTarget").SetAttribute("value", ((int)_target).ToString());
			browser.Document.GetElementById("chkSearchForms").SetAttribute("checked", _forms ? "checked" : "");
		}
		
		/// <summary>
		/// Overwrites the stored state first, then pushes it into the page through the other
		/// overload.
		/// </summary>
		public static void LoadState(WebBrowser browser, string term, SearchTarget target, bool forms)
		{
			_term = term;
			_target = target;
			_forms = forms;
			LoadState(browser);
		}

		public static void Init()
		{
			SurasData.Load(false);
			AyatsData.Load(false);
			KoranCommentsData.Load(false);
			HadithsData.Load(false);
			HadithsCommentsData.Load(false);
			Morphology.Init();
		}
		
		public static bool CheckIndexData()
		{
			return true;
		}

		/// <summary>
		/// Splits the normalised term with WordRegex and records, for each word, its zero-based
		/// position k and its WordId. With forms on, a word with three morphology entries adds
		/// three forms and an unknown word adds one form with Morphology.Unknown; with forms off,
		/// every word adds one Unknown form. For example, "A B" where A has 3 entries gives 4 forms
		/// with word values 0,0,0,1. A term with no words returns 0, which stops Search.
		/// </summary>
		public static int MakeForms()
		{
			FormsList.Clear();
			
			Match match = SearchData.WordRegex.Match(ReplaceTextSpecialChars(_term));
			int k = 0, j, i;
			SearchForm form = new SearchForm();
			while (match.Success)
			{
				form.word = k;
				form.text = match.Value;
				form.id = Morphology.WordId(form.text);
				if (_forms)
				{
					if ((j =Morphology.FindEntries(form.text)) > 0)
					{
						for (i = 0; i < j; i++)
						{
							// GetEntry reads from the result of the preceding FindEntries call, so
							// the two must stay in this order.
							form.entry = Morphology.GetEntry(i);
							FormsList.Add(form);
						}
					}
					else
					{
						form.entry = Morphology.Unknown;
						FormsList.Add(form);
					}
				}
				else
				{
						form.entry = Morphology.Unknown;
						FormsList.Add(form);
				}
				k++;
				match = match.NextMatch();
			}
			return FormsList.Count;
		}
		
		public static void Search(WebBrowser browser)
		{
			_found = 0;
			_index = 0;
			SaveState(_browser = browser);
			if (!CheckIndexData()) return;
			// An empty form list ends the search with _found at 0, so HasResults and navigation
			// stay off.
			if (MakeForms() == 0) return;
			
			if (_target == SearchTarget.All || _target == SearchTarget.Quran)
			{
				SurasData.Load(false);
				AyatsData.Load(false);
				SurasData.Search(FormsList);
				AyatsData.Search(FormsList);
				// An ayat match makes the title match of its own sura redundant; sura numbers are
				// 1-based, hence the -1. If sura 2 and one of its ayats both matched, match[1] is
				// cleared and SurasData.found drops by one.
				for (int i = 0; i < AyatsData.count; i++)
				{
					if (AyatsData.match[i] && SurasData.match[AyatsData.sura[i] - 1])
					{
						SurasData.match[AyatsData.sura[i] - 1] = false;
						SurasData.found--;
					}
				}
				_found += SurasData.found;
				_found += AyatsData.found;
			} else
			{
				// Sets that are not searched get found = 0, so the offset arithmetic in the result
				// lookups skips over them.
				SurasData.found = AyatsData.found = 0;
			}
			
			if (_target == SearchTarget.All || _target == SearchTarget.QuranComments)
			{
				KoranCommentsData.Load(false);
				_found += KoranCommentsData.Search(FormsList);
			} else
			{
				KoranCommentsData.found = 0;
			}
			
			if (_target == SearchTarget.All || _target == SearchTarget.Hadiths)
			{
				HadithsData.Load(false);
				_found += HadithsData.Search(FormsList);
			} else
			{
				HadithsData.found = 0;
			}

			if (_target == SearchTarget.All || _target == SearchTarget.HadithsComments)
			{
				HadithsCommentsData.Load(false);
				_found += HadithsCommentsData.Search(FormsList);
			} else
			{
				HadithsCommentsData.found = 0;
			}
			
			if (_found > 0)
			{
				// Builds the bookmark term from the raw term rather than the normalised one: its
				// words are joined by single spaces with SymbolRegex matches removed.
				bookmarkTerm = "";
				Match match = SearchData.WordRegex.Match(_term);
				while (match.Success)
				{
					if (bookmarkTerm.Length > 0) bookmarkTerm += " ";
					bookmarkTerm += SearchData.SymbolRegex.Replace(match.Value, "");
					match = match.NextMatch();
				}
				
				bookmarkTarget = (int)_target;
				bookmarkForms = _forms ? 1 : 0;
			}
		}

		/// <summary>
		/// Serves as the MatchEvaluator for each word in the displayed text. The word is normalised
		/// and, with forms on, its morphology entries are collected. It is wrapped in a highlight
		/// span if it equals the text of an Unknown form or shares an entry with any other form;
		/// otherwise it is returned unchanged.
		/// </summary>
		private static string MatchReplace(Match m)
		{
			string v = ReplaceTextSpecialChars(m.Value);
			if (v.Length > 0)
			{
				int k, j;
				ArrayList entryList = new ArrayList();
				if (_forms)
				{
					if ((j = Morphology.FindEntries(v)) > 0)
					{
						for (k = 0; k < j; k++)
						{
							entryList.Add(Morphology.GetEntry(k));
						}
					}
				}

				for (k = 0; k < FormsList.Count; k++)
				{
					SearchForm form = (SearchForm)FormsList[k];
					bool b = false;

					if (form.entry == Morphology.Unknown)
					{
						if (v == form.text) b = true;
					}
					else
					{
						if (entryList.Contains(form.entry)) b = true;
					}
					
					if (b)
					{
						return "<span class='searchHighlight'>" + m.Value + "</span>";
					}
				}
			}
			return m.Value;
		}

		/// <summary>
		/// Applies word highlighting only to text between tags, so tag names and attributes are
		/// never rewritten. i marks the first unprocessed character, j the next '&lt;' and k its
		/// closing '&gt;'. A segment that starts at a tag is skipped, an unclosed '&lt;' stops the
		/// loop, and the text after the last tag is processed once before the loop ends.
		/// </summary>
		private static string HighlightHtml(string str)
		{
			str = ReplaceHtmlSpecialChars(str);
			int i = 0;
			while (i < str.Length)
			{
				int j = str.IndexOf('<', i);
				string left;
				string right;
				string middle;
				int k;
				if (j == -1)
				{
					k = -1;
					left = str.Substring(0, i);
					middle = str.Substring(i);
					right = "";
				}
				else
				{
					k = str.IndexOf('>', j);
					if (k == -1)
					{
						break;
					}
					if (i == j)
					{
						i = k + 1;
						continue;
					}
					left = str.Substring(0, i);
					middle = str.Substring(i, j - i);
					right = str.Substring(j);
				}

				MatchEvaluator mth = new MatchEvaluator(MatchReplace);
				middle = SearchData.WordRegex.Replace(middle, mth);
				
				str = left + middle + right;
				
				if (j == -1)
				{
					break;
				}
				// middle may have grown, so i moves past the new middle plus the tag: for
				// "ab<b>cd" with "ab" grown to 33 characters, i = 33 + (4-2) + 1 = 36, just after
				// "<b>".
				i += middle.Length + (k - j) + 1;
			}
			return SuraContents.SpecialChars(str);
		}
		
		/// <summary>
		/// Maps _index to a set by subtracting found counts in order: sura titles, ayats, Quran
		/// comments, hadiths, hadith comments. MatchIndex then turns the n-th match into a record
		/// index. With 2 sura hits and 5 ayat hits, _index 4 becomes ayat match 2. An index beyond
		/// every set yields an empty string.
		/// </summary>
		public static string GetCurrentResultHtml()
		{
			string html = "";
			int i = _index;

			if (i < SurasData.found)
			{
				i = SurasData.MatchIndex(i);
				// Sura and hadith ids are the record index plus one.
				int sid = i + 1;
				html = Suras.GetSuraContentHtml(sid.ToString(), "0", "0", false).Html;
				html = HighlightHtml(html);
				html += string.Format("<div class='searchKoranLinks'>Перейти к <a href='sura.html?sid={0}'>С. {0}</a></div>", sid);
			}
			else if ((i = i - SurasData.found) < AyatsData.found)
			{
				i = AyatsData.MatchIndex(i);
				string sid = AyatsData.sura[i].ToString();
				string aid = AyatsData.ayat[i].ToString();
				html = Suras.GetSuraContentHtml(sid, aid, "0", false).Html;
				html = HighlightHtml(html);
				html += string.Format("<div class='searchKoranLinks'>Перейти к <a href='sura.html?sid={0}&scrollto={1}'>С. {0}, ст. {1}</a></div>", sid, aid);
			}
			else if ((i = i - AyatsData.found) < KoranCommentsData.found)
			{
				i = KoranCommentsData.MatchIndex(i);
				string cid = KoranCommentsData.number[i];
				string sid = KoranCommentsData.sura[i].ToString();
				string aid = KoranCommentsData.ayat[i].ToString();
				html = Comments.GetCommentHtml(cid, false);
				html = HighlightHtml(html);
				html = string.Format("<div class='searchCommentTitle'>Комментарий <a class='bookmark' href='bookmarks.xml%3Fcid={0}' title='Создать закладку' onFocus='this.blur();'>&nbsp;{1}&nbsp;</a></div><div class='searchCommentText'>{2}</div>", cid, Comments.FormatUICid(cid), html);
				// A comment stored with ayat "0" belongs to the sura heading, so its links carry
				// no scrollto.
				if (aid == "0")
					html += string.Format("<div class='searchCommentLinks'>Данный комментарий относится к заголовку <a href='popup.html?sid={0}&aid={1}'>С. {0}</a> (быстрый просмотр), перейти к <a href='sura.html?sid={0}'>С. {0}</a></div>", sid, aid);
				else
					html += string.Format("<div class='searchCommentLinks'>Данный комментарий относится к <a href='popup.html?sid={0}&aid={1}'>С. {0}, ст. {1}</a> (быстрый просмотр), перейти к <a href='sura.html?sid={0}&scrollto={1}'>С. {0}, ст. {1}</a></div>", sid, aid);
			}
			else if ((i = i - KoranCommentsData.found) < HadithsData.found)
			{
				i = HadithsData.MatchIndex(i);
				int hid = i + 1;
				html = Hadiths.GetHadithDataHtml(hid.ToString(), true, false);
				html = HighlightHtml(html);
				html = string.Format("<div class='searchHadithTitle'>Хадис <a class='bookmark' href='bookmarks.xml%3Fhid={0}' title='Создать закладку' onFocus='this.blur();'>&nbsp;{0}&nbsp;</a></div><div class='searchHadithText'>{1}</div>", hid, html);
			}
			else if ((i = i - HadithsData.found) < HadithsCommentsData.found)
			{
				i = HadithsCommentsData.MatchIndex(i);
				string hid = HadithsCommentsData.hadith[i].ToString();
				string cid = HadithsCommentsData.number[i].ToString();
				html = Comments.GetCommentHtml(hid, cid, false);
				html = HighlightHtml(html);
				html = string.Format("<div class='searchCommentTitle'>Комментарий <a class='bookmark' href='bookmarks.xml%3Fhid={0}&cid={1}' title='Создать закладку' onFocus='this.blur();'>&nbsp;{1}&nbsp;</a></div><div class='searchCommentText'>{2}</div><div class='searchCommentLinks'>Данный комментарий относится к <a href='popup.html?hid={0}'>Хадису {0}</a></div>", hid, cid, html);
			}

			if (html.Length > 0)
				html = "<div id='searchData' class='scroll'>" + html + "</div>";

			return html;
		}

		/// <summary>
		/// Builds an XML &lt;list&gt; with one &lt;item&gt; per result, whose id is 1-based and
		/// matches GoToResult, and whose titles use the same set mapping as GetCurrentResultHtml.
		/// It then renders the list through html\search_list.xslt. Returns "" when there are no
		/// results.
		/// </summary>
		public static string GetResultsListHtml()
		{			
			if (_found <= 0) return "";
			
			XmlDocument list = new XmlDocument();
			XmlDeclaration xmldecl = list.CreateXmlDeclaration("1.0", "utf-8", null);
			list.AppendChild(xmldecl);
			list.AppendChild(list.CreateWhitespace("\r\n"));
			
			XmlElement root = list.CreateElement("list");
			list.AppendChild(root);
			root.AppendChild(list.CreateWhitespace("\r\n"));

			int i;
			for (i = 0; i < _found; i++)
			{
				int k = i;
				string title = "";

				if (k < SurasData.found)
				{
					k = SurasData.MatchIndex(k);
					title = string.Format("Сура {0}, название", k + 1);
				}
				else if ((k = k - SurasData.found) < AyatsData.found)
				{
					k = AyatsData.MatchIndex(k);
					string sid = AyatsData.sura[k].ToString();
					string aid = AyatsData.ayat[k].ToString();
					title = string.Format("Сура {0}, стих {1}", sid, aid);
				}
				else if ((k = k - AyatsData.found) < KoranCommentsData.found)
				{
					k = KoranCommentsData.MatchIndex(k);
					string cid = KoranCommentsData.number[k];
					title = string.Format("Комментарий {0}", Comments.FormatUICid(cid));
				}
				else if ((k = k - KoranCommentsData.found) < HadithsData.found)
				{
					k = HadithsData.MatchIndex(k);
					title = string.Format("Хадис {0}", k + 1);
				}
				else if ((k = k - HadithsData.found) < HadithsCommentsData.found)
				{
					k = HadithsCommentsData.MatchIndex(k);
					string hid = HadithsCommentsData.hadith[k].ToString();
					string cid = HadithsCommentsData.number[k].ToString();
					title = string.Format("Хадис {0}, комментарий {1}", hid, cid);
				}

				XmlElement xmle = list.CreateElement("item");
                xmle.SetAttribute("id", (i + 1).ToString());
				xmle.InnerText = title;
				// The whitespace nodes only lay out the XML text; they carry no data.
				root.AppendChild(list.CreateWhitespace("\t"));
				root.AppendChild(xmle);
				root.AppendChild(list.CreateWhitespace("\r\n"));
			}
			
			StringBuilder b = new StringBuilder();
			StringWriter w = new StringWriter(b);
			XslCompiledTransform x = new XslCompiledTransform();
			x.Load(PathHelper.MapPath("html\\search_list.xslt"));
			x.Transform(list, null, w);
			w.Flush();
			w.Close();
			
			return b.ToString();
		}
		
		/// <summary>
		/// Shows the 1-based current position and the total, and links a bookmark built from the
		/// snapshot that Search stores when it finds results.
		/// </summary>
		public static string ResultStringFooter
		{
			get
			{
				return String.Format("Просмотр результатов поиска: <b>{0}</b> из <b><a class='bookmark' href='bookmarks.xml%3Fterm={1}&target={2}&forms={3}' title='Создать закладку' onFocus='this.blur();'>&nbsp;{4}&nbsp;</a></b> найденных", _index + 1, bookmarkTerm, bookmarkTarget, bookmarkForms, _found);
			}
		}
		
		public static bool HasResults
		{
			get { return (_found > 0); }
		}
		
		/// <summary>
		/// Going back is allowed only from a position after the first result.
		/// </summary>
		public static bool CanGoBack
		{
			get
			{
				return (_found > 0 && _index > 0);
			}
		}
		
		public static bool GoBack()
		{
			if (!CanGoBack) return false;
			
			_index--;
			
			return true;
		}
		
		/// <summary>
		/// Going forward is allowed only while a later result exists; with _found 3, _index 2
		/// cannot advance.
		/// </summary>
		public static bool CanGoForward
		{
			get
			{
				return (_found > 0 && _index + 1 < _found);
			}
		}
		
		public static bool GoForward()
		{
			if (!CanGoForward) return false;
			
			_index++;
			
			return true;
		}
		
		/// <summary>
		/// Takes the 1-based id used in the result list; out-of-range ids are rejected, so with
		/// _found 7, id 8 returns false.
		/// </summary>
		public static bool GoToResult(int id)
		{
			if (id < 1 || id > _found) return false;
			
			_index = id - 1;
			
			return true;
		}

		/// <summary>
		/// Gives the 1-based position, or 0 when there are no results.
		/// </summary>
		public static int ResultId
		{
			get
			{
				if (_found > 0) return _index + 1;
				else return 0;
			}
		}
	}
}
