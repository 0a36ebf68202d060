namespace Koran
{
	/// <summary>
	/// Одна словоформа поискового запроса.
	/// </summary>
	public struct SearchForm
	{
		public int word;	// номер слова в запросе
		public string text;	// текст слова
		public long id;		// код слова (Morphology.WordId)
		public int entry;	// номер статьи словаря или Morphology.Unknown
	}
}
