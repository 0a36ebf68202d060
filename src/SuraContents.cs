using System;
using System.CodeDom;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Koran
{
	/// <summary>
	/// Реализует утилиту для обработки содержимого страниц сур.
	/// </summary>
	public class SuraContents
	{
		#region Arabic font
		//
		// В последних версиях OC Windows включён шрифт Arabic Transparant,
		// в котором используются функциинальные расширения OpenType для
		// арабского шрифта. Для этого шрифта необходимо перехватывать ошибки
		// при указании FixBySimpleView и FixAllahByExtraSymbol
		//
		private static OperatingSystem os = Environment.OSVersion;
		/// <summary>
		/// Both flags are false and nothing shown sets them, so only the drop-group branch and the
		/// unconditional replacements take effect.
		/// </summary>
		private static bool FixAllahByExtraSymbol = false;
		private static bool FixBySimpleView = false;
		#endregion

		#region Char special processing
		public static string SpecialChars(string str)
		{
			// Only a spaced hyphen becomes an en dash, so hyphens inside words and numeric ranges
			// are left as they are.
			str = str.Replace(" - ", " &#8211; ");
			str = str.Replace(" -<", " &#8211;<");
      str = str.Replace("`", "&#769;");
			// Above major version 5 the tilde becomes a combining mark; on older systems it is
			// simply removed.
			str = str.Replace("~", (os.Version.Major > 5) ? "&#772;" : "");
			
			return str;
		}// SpecialChars()
		#endregion

		#region Поддержка Windows Vista
		// В текстах могут быть неверно расставлены силы ``хамза`` и ``маджра`` 
		// в слове ``аллах``, что приводит к некорректному отображению текста в 
		// системе Windows Vista. Отслеживаем исправляем эти ошибки перед
		// выполнением пред-стилевых замен.
		//
		private static Regex[] allah_names = 
		{
			// Исправляем эти строки только для Vista и больших систем
			new Regex(@"([{ ])(&amp;#1649;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1616;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1604;&amp;#1616;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1616;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1649;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1615;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1576;&amp;#1616;&amp;#1649;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1616;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1649;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1614;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1604;&amp;#1616;&amp;#1617;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1616;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1601;&amp;#1614;&amp;#1649;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1615;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1569;&amp;#1614;&amp;#1575;&amp;#1619;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1615;)([ }])",	RegexOptions.Compiled),
			new Regex(@"([{ ])(&amp;#1578;&amp;#1614;&amp;#1649;&amp;#1604;&amp;#1604;)(&amp;#1617;&amp;#1614;)(&amp;#1607;&amp;#1616;)([ }])",	RegexOptions.Compiled),
		};

		public static string FixArabic(string str)
		{
			// These fixes apply only above major version 5. The replacement either inserts an
			// extra entity between the third and fourth groups or drops the third group, depending
			// on FixAllahByExtraSymbol.
			if (os.Version.Major > 5)
				foreach (Regex RegEx_Allah in allah_names)  
					str = RegEx_Allah.Replace(str, FixAllahByExtraSymbol ? "$1$2$3&amp;#1600;$4$5" : "$1$2$4$5");

			if (FixBySimpleView) str = str.Replace("&amp;#1648;", "&amp;#1575;");

			// These replacements run on every system, whatever the OS version or flags.
			str = str.Replace("&amp;#1650;", "&amp;#1575;");
			str = str.Replace("&amp;#1729;", "&amp;#1607;");
			str = str.Replace("&amp;#1772;", "");

			return str;
		}// FixArabic()
		#endregion
		//
		// Поля и контракторы
		//
		private string html;
		private int head_pos, head_len;

		public SuraContents(string str)
		{
			string startHeader = "<!--header begin-->";
			string endHeader = "<!--header end-->";

			this.html = str;

			this.head_pos = str.IndexOf(startHeader);
			// If either marker is missing, IndexOf returns -1 and the offsets turn invalid, so
			// Header and Body then throw. The length covers the whole end marker.
			this.head_len = str.IndexOf(endHeader) + endHeader.Length - this.head_pos;
		}
		//
		// Открытые методы и свойства
		//

		public string Html
		{
			get { return this.html; }
		}

		public string Header
		{
			get { return this.html.Substring(this.head_pos, this.head_len); }
		}

		public string Body
		{
			// Body is the page with the header block cut out, so joining Header and Body does not
			// rebuild Html unless the header comes first.
			get { return this.html.Remove(this.head_pos, this.head_len); }
		}

	}// class SuraContents
}// Koran namespace
