/*
 * Keeps a per-table word index that answers searches over the suras, ayats, Koran comments,
 * hadiths and hadith comments tables. Each subclass's Load reads its table's rows ordered by id
 * and sets the row count, then calls MakeEntries. MakeEntries fills each row's sorted id and entry
 * lists from that table's index file. Search then marks the rows that hold every queried word.
 * MatchIndex turns the n-th hit back into a row position, and subclasses keep per-row fields such
 * as sura and ayat for those rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;

namespace Koran
{
    #region SearchData

    /// <summary>
    /// Base class for one indexed table; all arrays are indexed by row position, from 0 to count -
    /// 1, in the id order Load reads.
    /// </summary>
    public class SearchData
    {
        public string name;
        public string info;
        public string columns;

        public int count;
        public int found;
        /// <summary>
        /// Set by Search: true for rows that satisfied every query term in the last search.
        /// </summary>
        public bool[] match;
        /// <summary>
        /// Per row, Ids holds Int64 values and Entries holds Int32 values read from the index file;
        /// Search uses BinarySearch on both, so each list must be sorted ascending.
        /// </summary>
        public ArrayList[] Ids;
        public ArrayList[] Entries;

        /// <summary>
        /// Matches runs of Cyrillic letters (including Ё/ё) together with the apostrophe, backtick
        /// and tilde characters.
        /// </summary>
        public static Regex WordRegex = new Regex(
            @"[А-ЯЁа-яё'`~]+",
            RegexOptions.Compiled);

        public static Regex SymbolRegex = new Regex(
            @"['`~]+",
            RegexOptions.Compiled);

        public static ArrayList Unknowns = new ArrayList();

        public static string IndexPath
        {
            get { return Path.Combine(DBHelper.DataDir, @"index\"); }
        }

        public string IndexName
        {
            get { return Path.Combine(IndexPath, name + ".bin"); }
        }

        /// <summary>
        /// Returns true only if the index file exists and was written at or after dt; a missing
        /// file always reports a stale index.
        /// </summary>
        public bool CheckIndex(DateTime dt)
        {
            if (!File.Exists(IndexName)) return false;

            return File.GetLastWriteTime(IndexName) >= dt;
        }

        /// <summary>
        /// Redraws the progress cell only when the integer percentage changes. With count = 200,
        /// index 1 gives 0 vs 0 and is skipped, while index 2 gives 0 vs 1 and redraws. Index 0
        /// always redraws and skips the division check.
        /// </summary>
        void ShowProgress(int index)
        {
            if (index == 0 || ((index - 1) * 100 / count) < (index * 100 / count))
            {
                HtmlElement el = SearchHelper.Browser.Document.GetElementById("tdSearchInfo");
                el.InnerHtml = string.Format("<b>Индексация...</b><br><br>{0}: {1}%", info, index * 100 / count);
                SearchHelper.Browser.Invalidate(true);
                SearchHelper.Browser.Update();
            }

            // Sleep(0) gives up the rest of the time slice so other threads can run between rows.
            System.Threading.Thread.Sleep(0);
        }

        /// <summary>
        /// Allocates the per-row arrays for count rows. When update is true it stops there and
        /// leaves every Ids and Entries slot null.
        /// </summary>
        protected void MakeEntries(bool update)
        {
            match = new bool[count];
            Ids = new ArrayList[count];
            Entries = new ArrayList[count];

            if (!update)
            {
                try
                {
                    using (FileStream fs = File.Open(IndexName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] buf = new byte[8];
                        int n;
                        int i;

                        // Index file layout per row, in row order: an Int32 id count n, then n
                        // Int64 ids, then an Int32 entry count m, then m Int32 entries, all in
                        // BitConverter's machine byte order. A short read at any point throws into
                        // the catch below.
                        for (int index = 0; index < count; index++)
                        {
                            if (fs.Read(buf, 0, 4) != 4) throw new Exception();
                            n = BitConverter.ToInt32(buf, 0);
                            Ids[index] = new ArrayList(n);
                            for (i = 0; i < n; i++)
                            {
                                if (fs.Read(buf, 0, 8) != 8) throw new Exception();
                                Ids[index].Add(BitConverter.ToInt64(buf, 0));
                            }

                            if (fs.Read(buf, 0, 4) != 4) throw new Exception();
                            n = BitConverter.ToInt32(buf, 0);
                            Entries[index] = new ArrayList(n);
                            for (i = 0; i < n; i++)
                            {
                                if (fs.Read(buf, 0, 4) != 4) throw new Exception();
                                Entries[index].Add(BitConverter.ToInt32(buf, 0));
                            }
                        }
                    }
                }
                catch
                {
                    // On any failure, including a missing file or a truncated record, every row
                    // gets empty lists, replacing rows already read. Searches then find nothing
                    // rather than reading null lists.
                    MessageBox.Show(frmMain.IndexLoadError + ":\n\n" + IndexName, frmMain.FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    for (int index = 0; index < count; index++)
                    {
                        Ids[index] = new ArrayList();
                        Entries[index] = new ArrayList();
                    }
                }
            }
        }

        /// <summary>
        /// AND over words, OR over forms of one word: list must keep forms of the same word
        /// adjacent. For example, [w1/e5, w1/e7, w2/e9] matches a row whose Entries contain 5 or 7,
        /// and also contain 9. Returns the number of matching rows.
        /// </summary>
        public int Search(ArrayList list)
        {
            found = 0;
            for (int index = 0; index < count; index++)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Reset for each term, so match[index] only ends true if the last term also
                    // matched.
                    match[index] = false;
                    SearchForm form = (SearchForm)list[i];
                    // A form with no known entry is looked up by its id in the row's Ids instead,
                    // and it is checked on its own.
                    if (form.entry == Morphology.Unknown)
                    {
                        if (Ids[index].BinarySearch(form.id) >= 0) match[index] = true;
                    }
                    else
                    {
                        // Walks the run of consecutive forms sharing form.word; once one matches,
                        // the rest are only skipped over. i is left on the run's last form.
                        while (true)
                        {
                            if (!match[index] && Entries[index].BinarySearch(form.entry) >= 0) match[index] = true;
                            if ((i + 1) == list.Count || ((SearchForm)list[i + 1]).word != form.word)
                            {
                                break;
                            }
                            form = (SearchForm)list[++i];
                        }
                    }
                    // One unmatched term rules the row out, so the remaining terms are not
                    // checked.
                    if (!match[index])
                    {
                        break;
                    }
                }
                if (match[index]) found++;
            }
            return found;
        }

        /// <summary>
        /// Returns the row position of the zero-based index-th matching row. With match = [F, T, F,
        /// T] and index = 1, the loop passes row 1 and returns 3.
        /// </summary>
        public int MatchIndex(int index)
        {
            for (int i = 0; i < count; i++)
                if (match[i])
                    if (index-- == 0)
                        return i;
            // Also returned when fewer matches exist than requested, which is indistinguishable
            // from a hit at row 0.
            return 0;
        }
    }

    #endregion

    #region SearchSurasData

    public class SearchSurasData : SearchData
    {
        public SearchSurasData()
        {
            name = "suras";
            info = "Заголовки";
            columns = "id";
        }

        /// <summary>
        /// With update false, a table that is already loaded is kept. Otherwise the rows are
        /// re-read and the index arrays rebuilt.
        /// </summary>
        public void Load(bool update)
        {
            if (!update && count > 0) return;

            // ORDER BY id fixes the row order, which must agree with the record order in the index
            // file.
            DataTable dt = DBHelper.ExecuteDataSet("SELECT " + columns + " FROM " +
                name + " ORDER BY id").Tables[0];
            count = dt.Rows.Count;

            MakeEntries(update);
        }
    }

    #endregion

    #region SearchAyatsData

    public class SearchAyatsData : SearchData
    {
        public int[] sura;
        public int[] ayat;

        public SearchAyatsData()
        {
            name = "ayats";
            info = "Коран";
            columns = "id,sura,ayat";
        }

        public void Load(bool update)
        {
            if (!update && count > 0) return;

            DataTable dt = DBHelper.ExecuteDataSet("SELECT " + columns + " FROM " +
                name + " ORDER BY id").Tables[0];
            count = dt.Rows.Count;
            sura = new int[count];
            ayat = new int[count];

            for (int index = 0; index < count; index++)
            {
                // The direct casts require these columns to arrive as Int32; any other type throws
                // InvalidCastException.
                sura[index] = (int)dt.Rows[index]["sura"];
                ayat[index] = (int)dt.Rows[index]["ayat"];
            }

            MakeEntries(update);
        }
    }

    #endregion

    #region SearchKoranCommentsData

    public class SearchKoranCommentsData : SearchData
    {
        public string[] number;
        public int[] sura;
        public int[] ayat;

        public SearchKoranCommentsData()
        {
            name = "quran_comments";
            info = "Комментарии к Корану";
            columns = "id,number,sura,ayat";
        }

        public void Load(bool update)
        {
            if (!update && count > 0) return;

            DataTable dt = DBHelper.ExecuteDataSet("SELECT " + columns + " FROM " +
                name + " ORDER BY id").Tables[0];
            count = dt.Rows.Count;
            number = new string[count];
            sura = new int[count];
            ayat = new int[count];

            for (int index = 0; index < count; index++)
            {
                // number is kept as text via ToString, so a DBNull value becomes an empty string
                // instead of throwing.
                number[index] = dt.Rows[index]["number"].ToString();
                sura[index] = (int)dt.Rows[index]["sura"];
                ayat[index] = (int)dt.Rows[index]["ayat"];
            }

            MakeEntries(update);
        }
    }

    #endregion

    #region SearchHadithsData

    public class SearchHadithsData : SearchData
    {
        public SearchHadithsData()
        {
            name = "hadiths";
            info = "Хадисы";
            columns = "id";
        }

        public void Load(bool update)
        {
            if (!update && count > 0) return;

            DataTable dt = DBHelper.ExecuteDataSet("SELECT " + columns + " FROM " +
                name + " ORDER BY id").Tables[0];
            count = dt.Rows.Count;

            MakeEntries(update);
        }
    }

    #endregion

    #region SearchHadithsCommentsData

    public class SearchHadithsCommentsData : SearchData
    {
        public int[] hadith;
        public int[] number;

        public SearchHadithsCommentsData()
        {
            name = "hadiths_comments";
            info = "Комментарии к Хадисам";
            columns = "id,hadith,number";
        }

        public void Load(bool update)
        {
            if (!update && count > 0) return;

            DataTable dt = DBHelper.ExecuteDataSet("SELECT " + columns + " FROM " +
                name + " ORDER BY id").Tables[0];
            count = dt.Rows.Count;
            hadith = new int[count];
            number = new int[count];

            for (int index = 0; index < count; index++)
            {
                // The same Int32 requirement holds for the hadith and number columns here.
                hadith[index] = (int)dt.Rows[index]["hadith"];
                number[index] = (int)dt.Rows[index]["number"];
            }

            MakeEntries(update);
        }
    }

    #endregion
}
