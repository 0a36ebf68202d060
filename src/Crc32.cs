namespace Koran
{
	/// <summary>
	/// Контрольная сумма CRC-32 (полином 0xEDB88320).
	/// </summary>
	public static class Crc32
	{
		private static uint[] Table = MakeTable();

		private static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		/// <summary>
		/// Продолжает сумму crc по символам строки (по два байта на символ, младший первым).
		/// </summary>
		public static uint String(uint crc, string s)
		{
			crc = ~crc;
			foreach (char ch in s)
			{
				crc = Table[(crc ^ ch) & 0xFF] ^ (crc >> 8);
				crc = Table[(crc ^ (uint)(ch >> 8)) & 0xFF] ^ (crc >> 8);
			}
			return ~crc;
		}
	}
}
