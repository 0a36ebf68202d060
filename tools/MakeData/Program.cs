using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Koran;

namespace MakeData
{
	/// <summary>
	/// Makes data/koran.db from data/koran.sql and the search index data/index/*.bin
	/// (with data/morphology.txt) through the program's own word codes.
	/// Usage: mono MakeData.exe [path to the data folder, default src/data]
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			string dir = args.Length > 0 ? args[0] : Path.Combine("src", "data");
			string db = Path.Combine(dir, "koran.db");
			string index = Path.Combine(dir, "index");
			Directory.CreateDirectory(index);

			// Morphology: each word of line n is a form of entry n (lines counted from 1).
			SortedDictionary<long, SortedSet<int>> forms = new SortedDictionary<long, SortedSet<int>>();
			string[] lines = File.ReadAllLines(Path.Combine(dir, "morphology.txt"));
			for (int n = 1; n <= lines.Length; n++)
				foreach (long id in WordIds(lines[n - 1]))
				{
					if (!forms.ContainsKey(id)) forms[id] = new SortedSet<int>();
					forms[id].Add(n);
				}

			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(index, "morphology.bin"))))
			{
				w.Write(forms.Count);
				foreach (KeyValuePair<long, SortedSet<int>> form in forms)
				{
					w.Write(form.Key);
					w.Write((byte)form.Value.Count);
					foreach (int entry in form.Value) w.Write(entry);
				}
			}

			File.Delete(db);
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + db + ";Version=3"))
			{
				connection.Open();
				using (SqliteCommand command = new SqliteCommand(File.ReadAllText(Path.Combine(dir, "koran.sql")), connection))
					command.ExecuteNonQuery();

				// The indexed text of each table is the text it shows.
				WriteIndex(connection, index, "suras", "name_full", forms);
				WriteIndex(connection, index, "ayats", "text_full", forms);
				WriteIndex(connection, index, "quran_comments", "text", forms);
				WriteIndex(connection, index, "hadiths", "text", forms);
				WriteIndex(connection, index, "hadiths_comments", "comment_text", forms);
			}
		}

		/// <summary>
		/// The word codes of a text, normalised as the search term is (SearchHelper.MakeForms).
		/// </summary>
		static SortedSet<long> WordIds(string text)
		{
			SortedSet<long> ids = new SortedSet<long>();
			Match match = SearchData.WordRegex.Match(SearchHelper.ReplaceTextSpecialChars(text));
			for (; match.Success; match = match.NextMatch())
				ids.Add(Morphology.WordId(match.Value));
			return ids;
		}

		/// <summary>
		/// Per record in id order: Int32 count, Int64 word codes, Int32 count, Int32 entries (SearchData.MakeEntries).
		/// </summary>
		static void WriteIndex(SqliteConnection connection, string index, string table, string column,
			SortedDictionary<long, SortedSet<int>> forms)
		{
			DataTable dt = new DataTable();
			using (SqliteCommand command = new SqliteCommand("SELECT " + column + " FROM " + table + " ORDER BY id", connection))
				new SqliteDataAdapter(command).Fill(dt);

			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(index, table + ".bin"))))
				foreach (DataRow dr in dt.Rows)
				{
					SortedSet<long> ids = WordIds(dr[0].ToString());
					SortedSet<int> entries = new SortedSet<int>();
					foreach (long id in ids)
						if (forms.ContainsKey(id)) entries.UnionWith(forms[id]);

					w.Write(ids.Count);
					foreach (long id in ids) w.Write(id);
					w.Write(entries.Count);
					foreach (int entry in entries) w.Write(entry);
				}
		}
	}
}
