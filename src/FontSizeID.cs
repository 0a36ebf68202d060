/*
 * Three font size choices; as declared, Small is 0, Medium 1 and Large 2.
 */
namespace Koran
{
	public enum FontSizeID
	{
		Small,
		Medium,
		Large
	}
}
