/*
 * Five search scopes: Quran or hadith text, their comments, and All.
 */
namespace Koran
{
	public enum SearchTarget
	{
		Quran,
		QuranComments,
		Hadiths,
		HadithsComments,
		All
	}
}
