/*
 * Builds HTML for a single sura's page, for a table of contents of all suras and for a sura menu.
 * Each builder reads rows through DBHelper and serializes them with DataTable.WriteXml into a
 * StringBuilder. It then rewrites that XML text with regexes and string edits and runs an XSLT
 * stylesheet over the result. The suras columns page1, page2, … hold how many ayats fall on each
 * page of a sura; GetSuraContentHtml and GetSuraPagenumByAyat both read a sura's pages from these
 * columns. Count and Ayats report zero until Init has loaded the per-sura ayat counts.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace Koran
{
    public class Suras
    {
        /// <summary>
        /// Number of sura rows loaded by Init; zero before Init runs.
        /// </summary>
        static int _count;
        /// <summary>
        /// Ayat count of the (i+1)-th sura row in id order, at position i.
        /// </summary>
        static int[] _ayats;

        public static int Count { get { return _count; } }

        /// <summary>
        /// Returns 0 for a number outside 1.._count, including any call before Init; Ayats(1) reads
        /// _ayats[0].
        /// </summary>
        public static int Ayats( int sura )
        {
            if( sura < 1 || sura > _count )
                return 0;

            return _ayats[sura - 1];
        }

        /// <summary>
        /// Replaces both static fields on each call. The unboxing cast needs ayats_count to arrive
        /// as Int32, or it throws InvalidCastException.
        /// </summary>
        public static void Init()
        {
            DataTable dt = DBHelper.ExecuteDataSet(
                "SELECT ayats_count FROM suras ORDER BY id" ).Tables[0];

            _count = dt.Rows.Count;
            _ayats = new int[_count];
            for( int i = 0; i < _count; i++ )
            {
                DataRow dr = dt.Rows[i];
                _ayats[i] = (int)dr["ayats_count"];
            }
        }

        /// <summary>
        /// Selects ayats in one of four ways. With aid null, it takes the page given by pagenum, or
        /// page 1 if pagenum is null. With aid "a-b" it takes a range, with "a,b,c" a list, and
        /// otherwise a single ayat. Sura XML and ayat XML are then joined and marked up, a
        /// quick-access index is appended, and the stylesheet is applied.
        /// </summary>
        public static SuraContents GetSuraContentHtml( string sid, string aid, string pagenum, bool popup )
        {
            Regex textsArabRegex = new Regex( @".*<text_full>(.*)</text_full>.*<text_arab>(.*)</text_arab>.*",
                RegexOptions.Compiled|RegexOptions.Singleline );
            Regex suraCommentNameRegex = new Regex( @"(<name_full>.*)\[COMMENT_(0*([0-9]+[a-z]?))\](.*</name_full>)",
                RegexOptions.Compiled );
            Regex suraCommentNumberRegex = new Regex( @"(<number>.*)\[COMMENT_(0*([0-9]+[a-z]?))\](.*</number>)",
                RegexOptions.Compiled );
            Regex bookmarksRegex = new Regex( @"(</ayats_count>[\s]*<number>)([0-9]+)[\s]*",
                RegexOptions.Compiled );
            Regex ayatBookmarkRegex = new Regex( @"(<sura>)([0-9]+)(</sura>[\s]*<ayat>)([0-9]+)(</ayat>[\s]*<number>)([0-9]+)[\s]*",
                RegexOptions.Compiled );
            Regex commentRegex = new Regex( @"\[COMMENT_(0*([0-9]+[a-z]?))\]", RegexOptions.Compiled );
            Regex juzHizbRegex = new Regex( @"\[JUZ_([0-9]+),HIZB_([0-9]+)\]", RegexOptions.Compiled );
            Regex hizbRegex = new Regex( @"\[HIZB_([0-9]+)\]", RegexOptions.Compiled );
            Regex rubRegex = new Regex( @"\[RUB([0-9]+)_([0-9]+)\]", RegexOptions.Compiled );
            Regex spacesRegex = new Regex( @"[ ]+\\[ ]+", RegexOptions.Compiled );

            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter( sb );
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load( PathHelper.MapPath( string.Format( @"html\sura{0}.xslt", popup ? "_popup" : "" ) ) );

            string suraAyats = "SELECT * FROM ayats";

            if( aid == null )
            {
                if( pagenum != null )
                {
                    // For pagenum "3" this builds "SELECT page3 AS range, (page1 + page2) AS skip
                    // …". For "1" the loop adds nothing, so the text ends in "(" after TrimEnd and
                    // gets a 0.
                    suraAyats = string.Format( "SELECT page{0} AS range, (", int.Parse( pagenum ) );
                    for( int i = 1; i < Convert.ToInt32( pagenum ); i++ )
                        suraAyats += string.Format( "page{0} + ", i );

                    suraAyats = suraAyats.TrimEnd( new char[] { ' ', '+' } );
                    if( suraAyats.EndsWith( "(" ) )
                        suraAyats += "0";
                    
                    suraAyats += ") AS skip FROM suras WHERE id = " + int.Parse( sid );
                }
                else
                {
                    pagenum = "1";
                    suraAyats = string.Format( "SELECT page1 AS range, 0 AS skip FROM suras WHERE id = {0}", int.Parse( sid ) );
                }

                DataRow pagenumDr = DBHelper.ExecuteDataSet( suraAyats ).Tables[0].Rows[0];
                // With page1=7 and page2=6, page 3 skips 13 ayats and takes the next page3 ayats,
                // starting at ayat 14.
                suraAyats = string.Format( "SELECT TOP {2} * FROM ayats WHERE sura = {0} AND ayat > {1} ORDER BY ayat",
                   int.Parse( sid ), pagenumDr["skip"], pagenumDr["range"] );
            }
            else if( aid.IndexOf( '-' ) != -1 )
            {
                // "5-10" gives BETWEEN 5 AND 10; parts after the second are ignored, and
                // non-numeric parts make int.Parse throw FormatException.
                string[] ayatRange = aid.Split( '-' );
                suraAyats += string.Format( " WHERE sura = {0} AND ayat BETWEEN {1} AND {2} ORDER BY ayat", int.Parse( sid ), int.Parse( ayatRange[0] ), int.Parse( ayatRange[1] ) );
            }
            else if( aid.IndexOf( ',' ) != -1 )
                suraAyats += string.Format( " WHERE sura = {0} AND ayat IN ({1}) ORDER BY ayat", int.Parse( sid ),
                    string.Join( ",", Array.ConvertAll( aid.Split( ',' ), a => int.Parse( a ).ToString() ) ) );
            else
                suraAyats += string.Format( " WHERE sura = {0} AND ayat = {1}", int.Parse( sid ), int.Parse( aid ) );

            // The sura row is written first; suraDr is kept to build the quick-access index at the
            // end.
            DataTable dt = DBHelper.ExecuteDataSet( "SELECT * FROM suras WHERE id = " + int.Parse( sid ) ).Tables[0];
            DataRow suraDr = dt.Rows[0];

            dt.TableName = "sura";
            dt.DataSet.DataSetName = "suras";
            dt.WriteXml( writer, XmlWriteMode.IgnoreSchema );
            writer.Flush();

            string output = sb.ToString();
            // Groups: $2 is the number with leading zeros, $3 without.
            // "<name_full>X[COMMENT_012a]</name_full>" becomes
            // "<name_full>X</name_full><comment>012a</comment><shortcomment>12a</shortcomment>".
            // Without Singleline the marker must share a line with both tags.
            output = suraCommentNameRegex.Replace( output, "$1$4<comment>$2</comment><shortcomment>$3</shortcomment>" );
            output = suraCommentNumberRegex.Replace( output, "$1$4<ncomment>$2</ncomment><shortncomment>$3</shortncomment>" );

            // The writer writes into sb, so refilling sb with the rewritten text makes the next
            // WriteXml append the ayat XML after it.
            sb.Length = 0;
            sb.Append( output );

            dt = DBHelper.ExecuteDataSet( suraAyats ).Tables[0];

            dt.TableName = "ayat";
            dt.DataSet.DataSetName = "ayats";
            dt.WriteXml( writer, XmlWriteMode.IgnoreSchema );
                        
            writer.Flush();

            // The loop scans this snapshot but inserts into sb. Position m in outputx corresponds
            // to m0 in sb, which is m plus the length of all links inserted so far.
            string outputx = sb.ToString();

            // вставка ссылки овремя для прослушивания
            int m = 0;
            int m0 = 0, m1, n;
            while( ( m1 = outputx.IndexOf( "<ayat>", m ) ) != -1 )
            {
                m1 += 6;

                // Up to three digits are read into j and also into Arabic-Indic digits (offset
                // from U+0660). Longer numbers are still counted in n so they can be rejected
                // below.
                char[] aidc = new char[3];
                int j = 0;
                for( n = 0; Char.IsDigit( outputx[m1 + n] ); n++ )
                {
                    if( n < 3 )
                    {
                        j = j * 10 + ( outputx[m1 + n] - '0' );
                        aidc[n] = (char)( outputx[m1 + n] - '0' + '\u0660' );
                    }
                }
                m1 = m1 + n;

                // Skips anything that is not 1–3 digits directly followed by </ayat>, moving both
                // cursors past it.
                if( n == 0 || n > 3 ||
                    outputx.IndexOf( "</ayat>", m1 ) != m1 )
                {
                    m0 += m1 - m;
                    m = m1;
                }
                else
                {

                    // The link goes just before the next </text_arab>, so it relies on text_arab
                    // following ayat within the same row's XML.
                    m1 = outputx.IndexOf( "</text_arab>", m1 );
                    if( m1 == -1 )
                        break;
                    m0 += m1 - m;
                    m = m1;

                    // Sura "2", ayat 5 gives "002_005", used as both the mp3 file name and the
                    // span id.
                    string soundId = int.Parse( sid ).ToString( "D3" ) + "_" + j.ToString( "D3" );

                    string ayatLink = " &lt;a class='ayatNumber' title='Слушать айат на арабском' href='" + soundId +
                        ".mp3'&gt;&lt;span class='ayatNumber' id='" + soundId + "'&gt;" +
                        new string( aidc, 0, n ) + "&lt;/span&gt;&lt;/a&gt;";

                    // The link is written with &lt; and &gt; entities, so it stays element text
                    // rather than new XML elements.
                    sb.Insert( m0, ayatLink );
                    m0 += ayatLink.Length;
                }
            }

            output = sb.ToString();
            // The digits of the sura's <number>, which directly follows <ayats_count>, become both
            // the sid in the link and its visible text; %3F stands for '?'.
            output = bookmarksRegex.Replace( output, "$1&lt;a class='bookmark' href='bookmarks.xml%3Fsid=$2' title='Создать закладку' onFocus='this.blur();'&gt;&amp;nbsp;$2&amp;nbsp;&lt;/a&gt;" );
            // Keeps the sura and ayat values and wraps the ayat's <number> value ($6) in a link
            // that scrolls to that ayat ($4).
            output = ayatBookmarkRegex.Replace( output, "$1$2$3$4$5&lt;a class='bookmark' href='bookmarks.xml%3Fsid=$2&amp;scrollto=$4' title='Создать закладку' onFocus='this.blur();'&gt;&amp;nbsp;$6&amp;nbsp;&lt;/a&gt;" );

            // Only runs when ayat 1 is shown and the sura row's header column is true. sb is
            // cleared and reused to serialize the row with id 1.
            if( output.Contains( "<ayat>1</ayat>" ) && output.Contains( "<header>true</header>" ) )
            {
                sb.Length = 0;

                dt = DBHelper.ExecuteDataSet( "SELECT text_full, text_arab FROM ayats WHERE id = 1" ).Tables[0];

                dt.TableName = "header";
                dt.DataSet.DataSetName = "headers";
                dt.WriteXml( writer, XmlWriteMode.IgnoreSchema );

                writer.Flush();

                string headerXml = sb.ToString();
                // Singleline lets the pattern span the whole header document, so the entire
                // serialized text collapses to ayat 1 plus its two header elements.
                headerXml = textsArabRegex.Replace( headerXml, "<ayat>1</ayat> <header_text>$1</header_text> <header_text_arab>$2</header_text_arab>" );
                output = output.Replace( "<ayat>1</ayat>", headerXml );
            }

            writer.Close();

            output = SuraContents.FixArabic( output );

            // расставл быквы Аллах
            output = output.Replace( "{", "&lt;span class='allah'&gt;" );
            // These brace replacements apply to the whole output, not just to Arabic text.
            output = output.Replace( "}", "&lt;/span&gt;" );

            // расставл знак сажды
            output = output.Replace( "[SAJDAH]", "&lt;a class='sajdah' title='После прочтения этого айата делается глубокий поклон с касанием пола головой'&gt;&lt;span class='sajdah'&gt;۩&lt;/span&gt;&lt;/a&gt;" );

            // расставл знак руба
            output = output.Replace( "[RUB]", "&lt;span class='rub'&gt;۞&lt;/span&gt;" );

            // расставл коммент
            output = commentRegex.Replace( output, " &lt;a title='Открыть комментарий $2' href='popup.html?cid=$1'&gt;&lt;img src='images/info.gif'/&gt;&lt;/a&gt;" );

            // расставл джуз и хизб
            output = juzHizbRegex.Replace( output, "&amp;nbsp;&lt;span class='juz'&gt;$1-й джуз&lt;/span&gt; &lt;span class='hizb' &gt;$2-й хизб&lt;/span&gt;" );
            output = hizbRegex.Replace( output, "&amp;nbsp;&lt;span class='hizb'&gt;$1-й хизб&lt;/span&gt;" );
            // [RUB2_5] becomes a rub sign titled as quarter 2 of hizb 5.
            output = rubRegex.Replace( output, "&lt;a class='rub' title='$1-я четверть $2-го хизба'&gt;&lt;span class='rub'&gt;۞&lt;/span&gt;&lt;/a&gt;" );

            // исправ пробелы после \
            output = spacesRegex.Replace( output, "&lt;br/&gt;" );

            // From here sb holds the finished body that the index and root element are added to.
            sb.Length = 0;
            sb.Append( output );

            sb.Append( "<quickaccess>" );

            // Walks every ayat of the sura, moving to the next page when i passes the running
            // total. With page1=7 and page2=6, ayats 1–7 get page "1" and ayats 8–13 get page "2".
            string p = "1";
            int t = Convert.ToInt32( suraDr["page" + p] );
            for( int i = 1; i <= Convert.ToInt32( suraDr["ayats_count"] ); i++ )
            {
                if( i > t )
                {
                    p = ( Convert.ToInt32( p ) + 1 ).ToString();
                    t += Convert.ToInt32( suraDr["page" + p] );
                }

                // The string comparison with pagenum marks ayats on the shown page as "scroll".
                // When aid was given, pagenum is still null and every entry is "redirect".
                sb.Append( string.Format( "<index action='{0}' sid='{1}' aid='{2}' pagenum='{3}'/>", p == pagenum ? "scroll" : "redirect", sid, i, p ) );
            }

            sb.Append( "</quickaccess>" );
            // The sura table, the ayat table and quickaccess are siblings, so a single root is
            // added to make the text loadable by LoadXml.
            sb.Insert( 0, "<suracontents>" );
            sb.Append( "</suracontents>" );

            XmlDocument doc = new XmlDocument();
            doc.LoadXml( sb.ToString() );

            // FirstChild is the suracontents root, so the stylesheet can read the current page
            // from its pagenum attribute.
            doc.FirstChild.Attributes.Append( doc.CreateAttribute( "pagenum" ) ).Value = pagenum;

            sb = new StringBuilder();
            writer = new StringWriter( sb );

            transform.Transform( doc, null, writer );

            writer.Flush();
            writer.Close();

            output = sb.ToString();
            output = SuraContents.SpecialChars( output );

            return new SuraContents( output );
        }

        /// <summary>
        /// Adds page1..page5 counts until the total reaches the ayat. With page1=7 and page2=6,
        /// ayat 10 gives "2". Returns "" if the ayat lies past all five pages.
        /// </summary>
        public static string GetSuraPagenumByAyat( string sid, string aid )
        {
            DataTable dt = DBHelper.ExecuteDataSet(
                "SELECT page1,page2,page3,page4,page5 FROM suras WHERE id=" + int.Parse( sid ) ).Tables[0];

            DataRow dr = dt.Rows[0];

            int pageEnd = 0;
            int ayat = Convert.ToInt32( aid );

            for( int i = 0; i < dr.Table.Columns.Count; i++ )
            {
                pageEnd += Convert.ToInt32( dr["page" + ( i + 1 )] );
                if( pageEnd >= ayat )
                    return ( i + 1 ).ToString();
            }

            return "";
        }


        /// <summary>
        /// Unlike the sura page, FixArabic and SpecialChars run here before the comment markers are
        /// moved into their own elements.
        /// </summary>
        public static string GetSurasListHtml()
        {
            Regex suraCommentNameRegex = new Regex( @"(<name_full>.*)\[COMMENT_(0*([0-9]+[a-z]?))\](.*</name_full>)", RegexOptions.Compiled );
            Regex suraCommentNumberRegex = new Regex( @"(<number>.*)\[COMMENT_(0*([0-9]+[a-z]?))\](.*</number>)", RegexOptions.Compiled );
            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter( sb );

            DataTable dt = DBHelper.ExecuteDataSet( "SELECT * FROM suras ORDER BY id" ).Tables[0];

            dt.TableName = "sura";
            dt.DataSet.DataSetName = "suras";
            dt.WriteXml( writer, XmlWriteMode.IgnoreSchema );

            writer.Flush();
            writer.Close();

            string output = sb.ToString();
            output = SuraContents.FixArabic( output );
            output = SuraContents.SpecialChars( output );
            output = suraCommentNameRegex.Replace( output, "$1$4<comment>$2</comment><shortcomment>$3</shortcomment>" );
            output = suraCommentNumberRegex.Replace( output, "$1$4<ncomment>$2</ncomment><shortncomment>$3</shortncomment>" );

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load( PathHelper.MapPath( @"html\suras_toc.xslt" ) );

            XmlDocument doc = new XmlDocument();
            doc.LoadXml( output );

            sb = new StringBuilder();
            writer = new StringWriter( sb );

            transform.Transform(doc, null, writer );

            writer.Flush();
            writer.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Reads only id, name_full and info. The comment marker is dropped from name_full ($1$4)
        /// without adding comment elements.
        /// </summary>
        public static string GetSurasMenuHtml()
        {
            Regex suraCommentNameRegex = new Regex( @"(<name_full>.*)\[COMMENT_(0*([0-9]+[a-z]?))\](.*</name_full>)", RegexOptions.Compiled );
            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter( sb );

            DataTable dt = DBHelper.ExecuteDataSet( "SELECT id, name_full, info FROM suras ORDER BY id" ).Tables[0];

            dt.TableName = "sura";
            dt.DataSet.DataSetName = "suras";
            dt.WriteXml( writer, XmlWriteMode.IgnoreSchema );

            writer.Flush();
            writer.Close();

            string output = sb.ToString();
            output = SuraContents.SpecialChars( output );
            output = suraCommentNameRegex.Replace( output, "$1$4" );

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load( PathHelper.MapPath( @"html\suras_list.xslt" ) );

            XmlDocument doc = new XmlDocument();
            doc.LoadXml( output );

            sb = new StringBuilder();
            writer = new StringWriter( sb );

            transform.Transform( doc, null, writer );

            writer.Flush();
            writer.Close();

            return sb.ToString();
        }
    }

}
