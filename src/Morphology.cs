using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using frm = Koran.frmMain;

namespace Koran
{
	/// <summary>
	/// This module implements morphology-based search index for Arabic words.
	/// </summary>
	public static class Morphology
	{
		#region Constants

		public static int Unknown { get { return -1; } }

		#endregion Constants

		#region Indexing

		//
		// Морфологический индекс содержит записи вида:
		//
		// [64-битный-код-слова] [количество-совпавших-аятов] [номер-первого-аята] ... [номер-N-го-аята]
		//
		// где N <= 255
		//

		private static ArrayList AllId = new ArrayList();
		private static ArrayList Index = new ArrayList();
		private static ArrayList WordEntries = new ArrayList();


		/// <summary>
		/// Полный путь к индексу в словаре
		/// </summary>
		/// 
		public static string IndexName
		{
			get { return Path.Combine(SearchData.IndexPath, "morphology.bin"); }
		}


		/// <summary>
		/// Проверять ли состояние индекса?
		/// </summary>
		/// <param name="dt">Дата последнего обновления библиотеки</param>
		/// <returns>True - если индекс существует и не старше библиотеки.</returns>
		/// 
		public static bool CheckIndex(DateTime dt)
		{
			// The index counts as current only if it was written at or after the given date; an
			// older or missing file means it has to be rebuilt.
			if (File.Exists(IndexName))
				return File.GetLastWriteTime(IndexName) >= dt;

			return false;
		}// CheckIndex()


		/// <summary>
		/// Проверить готовность морфологического словаря
		/// </summary>
		/// <returns>True - если словарь готов к использованию.</returns>
		/// 
		public static bool Init()
		{
			if (Index.Count == 0)
				LoadIndex();

			return (Index.Count > 0);
		}// Init()


		/// <summary>
		/// Выполняет поиск заданного слова в морфологическом словаре
		/// </summary>
		/// <param name="word">Слово для поиска</param>
		/// <returns>Количество найденных точных совпадений.</returns>
		/// 
		public static int FindEntries(string word)
		{
			  if (!Init()) return Unknown;
				// Entries from the previous search are dropped before the empty-word check, so an
				// empty word leaves GetEntry with nothing to return.
				WordEntries.Clear();

			  if (word == null || word.Length == 0)
				  return 0;
			
				// Получаем код слова
			  long cid = WordId(word);

				// AllId holds the word codes in the same order as Index, so the position found
				// here is also the position of the matching entry. BinarySearch is only correct if
				// the file was written with codes in ascending order; nothing here sorts them
				// after loading.
				int i = AllId.BinarySearch(cid);

				if (i >= 0)
				{
					MorphologyIndex entry = (MorphologyIndex) Index[i];
					for (int j = 0; j < entry.Entries.Count; j++)
						WordEntries.Add( entry.Entries[j] );
				}

				return WordEntries.Count;
		}// FindEntries()


		/// <summary>
		/// Возвращает базовый номер аята по заданному идентификационному номеру.
		/// </summary>
		/// <param name="index">Порядковый номер.</param>
		/// <returns></returns>
		/// 
		public static int GetEntry(int index)
		{
			if (index < 0 || index >= WordEntries.Count)
				return Unknown;

			return (int) WordEntries[index];
		}// GetEntry()

	
		/// <summary>
		/// Возвращает уникальный 64-битный код арабского слова.
		/// Код формируется путём прямого кодирования первой и
		/// последней буквы, а также длины слова в 64 битах,
		/// а также контрольной суммы целого слова.
		/// </summary>
		/// <param name="word"></param>
		/// <returns>64-битный код слова.</returns>
		/// 
		public static long WordId(string word)
		{
			if (word == null || word.Length == 0)
				return 0;

			long l1 = word[0];
			// The cast to short can make this negative for characters above 0x7FFF; the mask two
			// lines below keeps only the low byte, so the sign does not reach the code.
			long l2 = (short) word[word.Length - 1];
			long l3 = Crc32.String(0, word);
			long l4 = (short) word.Length;
			
			l2 &= 255;
			l2 += (l4 &255) * 256;

			// Layout of the code: bits 0-15 hold the first character, bits 16-23 the low byte of
			// the last character, bits 24-31 the low byte of the length, and the CRC sits from bit
			// 32 up. Example: first char 0x0627, last byte 0x45, length 3 gives 0x0627 + 65536 *
			// (0x45 + 3 * 256).
			return l1 + 65536 * l2 + 4294967296 * l3;
		}// WordId()


		/// <summary>
		/// Удаление морфологического индекса.
		/// </summary>
		/// 
		public static bool ClearIndex()
		{
			return false;
		}// ClearIndex()


		/// <summary>
		/// Update morphology index
		/// </summary>
		/// 
		public static void UpdateIndex(int entry)
		{ }


		/// <summary>
		/// Save index to a disk
		/// </summary>
		/// 
		public static void SaveIndex()
		{
			try
			{
				// A read-only attribute would make FileMode.Create fail, so it is cleared before
				// the file is overwritten.
				if (File.Exists(IndexName))
					File.SetAttributes(IndexName, FileAttributes.Normal);

				using (FileStream stream = File.Open(IndexName, FileMode.Create))
				{
					// File layout: a 4-byte entry count, then for each entry an 8-byte word code,
					// a 1-byte list length, and that many 4-byte numbers. LoadIndex reads the same
					// layout back.
					stream.Write(BitConverter.GetBytes(Index.Count), 0, 4);
					for (int i = 0; i < Index.Count; i++)
					{
						MorphologyIndex entry = (MorphologyIndex) Index[i];

						stream.Write(BitConverter.GetBytes( (long) AllId[i] ), 0, 8);
						
						int count = entry.Entries.Count;
						// Only the low byte of the count is written, so a list longer than 255
						// wraps and the file no longer matches what follows. The check below warns
						// about this but writes the entry anyway.
						stream.WriteByte( (byte) count);

						if (count < 1 || count > 255)
							MessageBox.Show("ID entries = " + count, "Incorrect entries count",
								MessageBoxButtons.OK, MessageBoxIcon.Warning);

						foreach (int e in entry.Entries)
							stream.Write(BitConverter.GetBytes(e), 0, 4);

					}// Fill all entries at a time
				}// Write morphology index
			}
			catch
			{
				MessageBox.Show(frm.IndexSaveError + ":\n\n" + IndexName,
					frm.FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}// SaveIndex()


		/// <summary>
		/// Load index from a file
		/// </summary>
		/// 
		public static void LoadIndex()
		{
			AllId.Clear();
			Index.Clear();

			try
			{
				using (FileStream stream = File.Open(IndexName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					long CID;
					int i, j, count, entries, entry;

					byte[] bytes = new byte[8];

					// Read index size
					if (stream.Read(bytes, 0, 4) != 4) throw new Exception();
					entries = BitConverter.ToInt32(bytes, 0);

					for (i = 0; i < entries; i++)
					{
						// Read Word code
						if (stream.Read(bytes, 0, 8) != 8) throw new Exception();
						CID = BitConverter.ToInt64(bytes, 0);

						// Read elements count
						count = stream.ReadByte();

						MorphologyIndex data;
						data.Entries = new ArrayList(count);

						for (j = 0; j < count; j++)
						{
							// Read element id
							if (stream.Read(bytes, 0, 4) != 4) throw new Exception();
							entry = BitConverter.ToInt32(bytes, 0);

							data.Entries.Add(entry);
						}

						AllId.Add(CID);
						Index.Add(data);
					}// Read all elements
				}// Read the index

			}
			catch
			{
				MessageBox.Show(frm.IndexLoadError + ":\n\n" + IndexName,
					frm.FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				// Only Index is cleared here, so AllId can keep codes from a partial read. Init
				// looks only at Index.Count, so a failed load counts as "not ready" and the next
				// Init tries the file again.
				Index.Clear();
			}
		}// LoadIndex()

		#endregion
	}// Morphology
}
