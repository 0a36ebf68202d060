/*
 * Builds HTML fragments for stored comments and converts comment ids between their zero-padded
 * stored form and their display form. Each GetCommentHtml overload reads a cid that is either a
 * "from-to" range or a comma list and builds a query with one "?" per value. It passes the values
 * through CreateParameters, runs the query via DBHelper, and turns each returned row into HTML.
 * Each row's text goes through SuraContents.SpecialChars and then a fixed sequence of regex
 * replacements that turn bracket markup into links. OleDb binds parameters by position, so the
 * values must follow the order of the "?" marks.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Windows.Forms;
using System.Web;
using System.Text.RegularExpressions;

namespace Koran
{
	/// <summary>
	/// Summary description for Comments.
	/// </summary>
	public class Comments
	{
		#region High-level functions
		/// <summary>
		/// Find
		/// </summary>
		/// <param name="cid"></param>
		/// <returns></returns>
		public static string FormatUICid(string cid)
		{
			// Only leading zeros are stripped, on each side of a range: "0012-0015" becomes
			// "12-15", and "012a" becomes "12a".
			char[] trim_chars = {'0'};

			if (cid.IndexOf("-") != -1)
			{
				// Only the first two parts are used, as the start and end of the range.
				string[] cids = cid.Split('-');

				return string.Format("{0}-{1}",
					cids[0].TrimStart(trim_chars),
					cids[1].TrimStart(trim_chars));
			}
			else
				return cid.TrimStart(trim_chars);
		}// FormatUICid()


		/// <summary>
		/// Формирует строку запроса к базе данных.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		/// 
		public static string FormatDBCid(string cid)
		{
			// Only digits are counted; letter suffixes are kept but ignored. As soon as a fourth
			// digit is seen, the cid is returned unchanged. Otherwise one "0" is always prepended,
			// with one more for fewer than 2 digits and another for fewer than 3. So "5" becomes
			// "0005", "123" becomes "0123" and "12a" becomes "0012a".
			int num_len = 0;

			foreach (char ch in cid)
				if (Char.IsDigit(ch))
					if ((++num_len) == 4) return cid;

			return 
				string.Format("0{0}{1}{2}",
					(num_len < 2) ? "0" : "",
					(num_len < 3) ? "0" : "",
					cid);
		}// FormatDBCid()


		/// <summary>
		/// Find
		/// </summary>
		/// <param name="cid"></param>
		/// <returns></returns>
		public static string GetCommentHtml(string cid, bool bookmark )
		{
			// Нужные ссылки
			const string brk    = "[ ]+\\\\[ ]+";
			// Unlike bold, this needs spaces before [b]. It runs first, so spaced bold text also
			// gets a line break; bold then handles what is left.
			const string b      = "[ ]+\\[b\\]([^\\[]*)\\[/b\\][ ]*";
			const string bold   = @"\[b\]([^\[]*)\[/b\][ ]*";
			const string s      = @"\[SURA([0-9]+)\]";
			const string s_a    = @"\[SURA([0-9]+)_AYAT([0-9]+)\]";
  		const string s_a1a2 = @"\[SURA([0-9]+)_AYAT([0-9]+)-AYAT([0-9]+)\]";
			const string s_a1a3 = @"\[SURA([0-9]+)_AYAT([0-9]+[\,]+[0-9]+[\,0-9]*)\]";
			// Group 1 keeps the leading zeros for the link target, and group 2 drops them for the
			// label. "[COMMENT012a]" links to cid=012a but shows "прим. 12a".
			const string c      = @"\[COMMENT(0*([0-9]+[a-z]?))\]";
			// Does not clash with c, because c needs "]" right after the first id.
			const string c_c    = @"\[COMMENT(0*([0-9]+[a-z]?))-(0*([0-9]+[a-z]?))\]";
			const string h_c    = @"\[COMMENT([0-9]+)_([0-9]+)\]";
        
			// Специальные сравнения
			Regex RegExBreak = new Regex(brk, RegexOptions.Compiled);
			Regex RegExBoldB = new Regex(b, RegexOptions.Compiled);
			Regex RegExBoldS = new Regex(bold, RegexOptions.Compiled);
    
			// Гиперссылки
			Regex RegEx_SHREF     = new Regex(s, RegexOptions.Compiled);
			Regex RegEx_SA_HREF   = new Regex(s_a, RegexOptions.Compiled);
			Regex RegEx_SA1A2_HREF= new Regex(s_a1a2, RegexOptions.Compiled);
    	Regex RegEx_SA1A3_HREF= new Regex(s_a1a3, RegexOptions.Compiled);
			Regex RegEx_CHREF     = new Regex(c, RegexOptions.Compiled);    
			Regex RegEx_CC_HREF   = new Regex(c_c, RegexOptions.Compiled);
			Regex RegEx_HC_HREF   = new Regex(h_c, RegexOptions.Compiled);

			// Формируем запрос к базе данных
			string select;
			OleDbParameter[] parameters;
			// A dash means a BETWEEN range on number; anything else is split on commas into an IN
			// list.
			if (cid.IndexOf("-") != -1)
			{
				string[] range = cid.Split('-');
				select = "SELECT [number], [text] FROM quran_comments WHERE number BETWEEN ? AND ?";
				// The values stay strings (numeric is false), so the ids are compared exactly as
				// the caller formatted them.
				parameters = CreateParameters(new string[] { range[0], range[1] }, false);
			}
			else
			{
				string[] ids = cid.Split(',');
				select = string.Format("SELECT [number], [text] FROM quran_comments WHERE number IN ({0})",
					Placeholders(ids.Length));
				parameters = CreateParameters(ids, false);
			}

    
			// Получаем текст запроса
			DataTable dt = DBHelper.ExecuteDataSet(select, parameters).Tables[0];
    
			StringBuilder sb = new StringBuilder();
    
			foreach (DataRow dr in dt.Rows) 
			{
				string CID = dr["number"].ToString();

				// The rule is added only between rows, never before the first one.
				if (sb.Length > 0)
					sb.Append("<hr class='comment'/>");

				// The link carries the stored CID, while the label shows its zero-stripped form.
				if (bookmark)
					sb.Append(string.Format("<b><a class='bookmark' href='bookmarks.xml%3Fcid={0}' title='Создать закладку' onFocus='this.blur();'>&nbsp;{1}&nbsp;</a></b>&nbsp;&nbsp;",
						CID, FormatUICid(CID)));
      
				string inner = dr["text"].ToString();
        
				// Выполняем замены
				inner = SuraContents.SpecialChars(inner);
				// The break and spaced-bold replacements must run before RegExBoldS. Otherwise the
				// unspaced pattern would consume spaced [b] markup and the preceding <br/> would
				// be lost.
				inner = RegExBreak.Replace(inner, "<br/><span class='commentBreak'>&nbsp;</span>");
				inner = RegExBoldB.Replace(inner, "<br/><strong>$1</strong>&nbsp;");
				inner = RegExBoldS.Replace(inner, "<strong>$1</strong>&nbsp;");
      
				// Добавляем гиперссылки
				inner = RegEx_SHREF.Replace(inner, "<a href='sura.html?sid=$1'>С. $1</a>");
				inner = RegEx_SA_HREF.Replace(inner, "<a href='popup.html?sid=$1&aid=$2'>С. $1, ст. $2</a>");
				inner = RegEx_SA1A2_HREF.Replace(inner, "<a href='popup.html?sid=$1&aid=$2-$3'>С. $1, ст. $2-$3</a>");
        inner = RegEx_SA1A3_HREF.Replace(inner, "<a href='popup.html?sid=$1&aid=$2'>С. $1, ст. $2</a>");
				inner = RegEx_CHREF.Replace(inner, "<a href='popup.html?cid=$1'>прим. $2</a>");
				inner = RegEx_CC_HREF.Replace(inner, "<a href='popup.html?cid=$1-$3'>прим. $2-$4</a>");
				inner = RegEx_HC_HREF.Replace(inner, "<a href='popup.html?hid=$1&cid=$2'>Хадис $1, прим. $2</a>");

				sb.Append(inner);
			}

			return sb.ToString();
		}// GetCommentHtml()


		/// <summary>
		/// Find
		/// </summary>
		/// <param name="cid"></param>
		/// <returns></returns>
		public static string GetCommentHtml(string hid, string cid, bool bookmark)
		{
			// Нужные ссылки
			const string brk      = "[ ]+\\\\[ ]+";
			const string s        = @"\[SURA([0-9]+)\]";
			const string s_t      = @"\[SURA([0-9]+)_TITLE]";
			const string s_a      = @"\[SURA([0-9]+)_AYAT([0-9]+)\]";
			const string s_a1a2   = @"\[SURA([0-9]+)_AYAT([0-9]+)-([0-9]+)\]";
			const string s_a1a3   = @"\[SURA([0-9]+)_AYAT([0-9]+[\,]+[0-9]+[\,0-9]*)\]";
			const string c        = @"\[COMMENT_([0-9]+)\]";
			const string h_c      = @"\[COMMENT([0-9]+)_([0-9]+)\]";
			const string h        = @"\[HADITH([^0-9]*)([0-9]+)\]";

			// Специальные сравнения
			Regex RegExBreak = new Regex(brk, RegexOptions.Compiled);

			// Гиперссылки
			Regex RegEx_SHREF     = new Regex(s, RegexOptions.Compiled);
			Regex RegEx_STHREF    = new Regex(s_t, RegexOptions.Compiled);
			Regex RegEx_SA_HREF   = new Regex(s_a, RegexOptions.Compiled);
			Regex RegEx_SA1A2_HREF= new Regex(s_a1a2, RegexOptions.Compiled);
			Regex RegEx_SA1A3_HREF= new Regex(s_a1a3, RegexOptions.Compiled);
			Regex RegEx_CHREF     = new Regex(c, RegexOptions.Compiled);    
			Regex RegEx_HC_HREF   = new Regex(h_c, RegexOptions.Compiled);
			Regex RegEx_HCHREF    = new Regex(h, RegexOptions.Compiled);

			// Формируем запрос к базе данных
			string select;
			string[] values;
			// hid is always the first value, because its "?" comes first in both queries.
			if (cid.IndexOf("-") != -1)
			{
				string[] range = cid.Split('-');
				select = "SELECT * FROM hadiths_comments WHERE hadith = ? AND number BETWEEN ? AND ?";
				values = new string[] { hid, range[0], range[1] };
			}
			else
			{
				string[] ids = cid.Split(',');
				select = string.Format("SELECT * FROM hadiths_comments WHERE hadith = ? AND number IN ({0})",
					Placeholders(ids.Length));
				// The ids are copied in after hid, so their positions line up with the IN
				// placeholders.
				values = new string[ids.Length + 1];
				values[0] = hid;
				ids.CopyTo(values, 1);
			}
          
			// Получаем текст запроса
			DataTable dt = DBHelper.ExecuteDataSet(select, CreateParameters(values, true)).Tables[0];
    
			StringBuilder sb = new StringBuilder();
    
			foreach (DataRow dr in dt.Rows) 
			{
				if (sb.Length > 0)
					sb.Append("<hr class='comment'/>");
				// Each row opens a div. Every break marker closes the current div and opens a
				// hadithComment div, and the closing tag appended after the text balances the last
				// one.
				sb.Append("<div>");
				if (bookmark)
					sb.Append(string.Format("<b><a class='bookmark' href='bookmarks.xml%3Fhid={0}&cid={1}' title='Создать закладку' onFocus='this.blur();'>&nbsp;{1}&nbsp;</a></b>&nbsp;&nbsp;",
						hid, dr["number"].ToString()));
      
				string inner = dr["comment_text"].ToString();
        
				// Выполняем замены
				inner = SuraContents.SpecialChars(inner);
				// Curly braces mark bold text in this table. They are replaced here, and no later
				// pattern uses braces.
				inner = inner.Replace("{","<strong>");
				inner = inner.Replace("}","</strong>");
				inner = RegExBreak.Replace(inner, "</div><div class='hadithComment'>");
      
				// Добавляем гиперссылки
				inner = RegEx_SHREF.Replace(inner, "<a href='popup.html?sid=$1'>С. $1</a>");
				inner = RegEx_STHREF.Replace(inner, "<a href='popup.html?sid=$1&aid=0'>С. $1</a>");
				inner = RegEx_SA_HREF.Replace(inner, "<a href='popup.html?sid=$1&aid=$2'>С. $1, ст. $2</a>");
				inner = RegEx_SA1A2_HREF.Replace(inner, "<a href='popup.html?sid=$1&aid=$2-$3'>С. $1, ст. $2-$3</a>");
				inner = RegEx_SA1A3_HREF.Replace(inner, "<a href='popup.html?sid=$1&aid=$2'>С. $1, ст. $2</a>");
				// A plain [COMMENT_n] points to a note of the same hadith, so the current hid is
				// put into the link.
				inner = RegEx_CHREF.Replace(inner, "<a href='popup.html?hid=" + hid + "&cid=$1'>прим. $1</a>");
				inner = RegEx_HC_HREF.Replace(inner, "<a href='popup.html?hid=$1&cid=$2'>Хадис $1, прим. $2</a>");
				// Any non-digit text between HADITH and the number is captured in group 1 and kept
				// in the label.
				inner = RegEx_HCHREF.Replace(inner, "<a href='popup.html?hid=$2'>Хадис$1 $2</a>");

				sb.Append(inner);
				sb.Append("</div>");
			}
      
			return sb.ToString();
		}// GetCommentHtml()
		#endregion

		#region Query parameters
		/// <summary>
		/// Формирует список позиционных параметров запроса.
		/// </summary>
		private static string Placeholders(int count)
		{
			// For count 3 this gives "?,?,?"; for 0 it gives an empty string.
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < count; i++)
				sb.Append(i == 0 ? "?" : ",?");
			return sb.ToString();
		}// Placeholders()


		/// <summary>
		/// Создаёт параметры запроса для заданных значений.
		/// </summary>
		private static OleDbParameter[] CreateParameters(string[] values, bool numeric)
		{
			// The names are "@p" plus the index, but OleDb matches parameters by position, so the
			// array order is what counts.
			OleDbParameter[] parameters = new OleDbParameter[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				int number;
				// In numeric mode, values that parse as int are sent as ints and the rest stay
				// strings: "12" becomes 12, while "12a" stays "12a".
				object value = (numeric && int.TryParse(values[i], out number)) ? (object) number : values[i];
				parameters[i] = new OleDbParameter("@p" + i, value);
			}
			return parameters;
		}// CreateParameters()
		#endregion
	}
}
