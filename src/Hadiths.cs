using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace Koran
{
    /// <summary>
    /// Хадисы из таблицы hadiths(id, text). Листы XSLT получают hadiths/hadith/id и text;
    /// text несёт разметку, экранированную один раз (выводится с disable-output-escaping).
    /// </summary>
    public class Hadiths
    {
        static int _count;

        public static int Count { get { return _count; } }

        /// <summary>
        /// Ids are assumed to run 1..N with no gaps, as the hadith numbers are.
        /// </summary>
        public static void Init()
        {
            _count = DBHelper.ExecuteDataSet( "SELECT id FROM hadiths ORDER BY id" ).Tables[0].Rows.Count;
        }

        public static string GetHadithsListHtml( string xslt )
        {
            string xml = GetXml( DBHelper.ExecuteDataSet( "SELECT id, text FROM hadiths ORDER BY id" ).Tables[0] );

            // The list drops the comment markers from the text.
            xml = commentRegex.Replace( xml, "" );

            return SuraContents.SpecialChars( Transform( xml, xslt ) );
        }

        public static string GetHadithDataHtml( string hid, bool popup, bool bookmark )
        {
            DataTable dt = DBHelper.ExecuteDataSet( "SELECT id, text FROM hadiths WHERE id = ?",
                new OleDbParameter[] { new OleDbParameter( "@p0", int.Parse( hid ) ) } ).Tables[0];

            int id = (int)dt.Rows[0]["id"];
            string xml = GetXml( dt );

            // The markup is written already escaped because it sits inside XML text, as in Suras.
            xml = commentRegex.Replace( xml, " &lt;a href='popup.html?hid=" + id + "&amp;cid=$1'&gt;прим. $1&lt;/a&gt;" );

            if( bookmark )
                xml = xml.Replace( "<text>", "<text>&lt;b&gt;&lt;a class='bookmark' href='bookmarks.xml%3Fhid=" + id +
                    "' title='Создать закладку' onFocus='this.blur();'&gt;&amp;nbsp;" + id + "&amp;nbsp;&lt;/a&gt;&lt;/b&gt;&amp;nbsp;&amp;nbsp;" );

            string output = Transform( xml, string.Format( @"html\hadith{0}.xslt", popup ? "_popup" : "" ) );

            return SuraContents.SpecialChars( output );
        }

        static Regex commentRegex = new Regex( @"\[COMMENT_([0-9]+)\]", RegexOptions.Compiled );

        /// <summary>
        /// Writes the rows as &lt;hadiths&gt;&lt;hadith&gt;...&lt;/hadith&gt;&lt;/hadiths&gt;.
        /// </summary>
        static string GetXml( DataTable dt )
        {
            StringWriter writer = new StringWriter();

            dt.TableName = "hadith";
            dt.DataSet.DataSetName = "hadiths";
            dt.WriteXml( writer, XmlWriteMode.IgnoreSchema );
            writer.Close();

            return writer.ToString();
        }

        static string Transform( string xml, string xslt )
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load( PathHelper.MapPath( xslt ) );

            XmlDocument doc = new XmlDocument();
            doc.LoadXml( xml );

            StringWriter writer = new StringWriter();
            transform.Transform( doc, null, writer );
            writer.Close();

            return writer.ToString();
        }
    }
}
