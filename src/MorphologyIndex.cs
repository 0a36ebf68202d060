using System.Collections;

namespace Koran
{
	/// <summary>
	/// Запись морфологического индекса: номера статей словаря для одного кода слова.
	/// </summary>
	public struct MorphologyIndex
	{
		public ArrayList Entries;
	}
}
