using System.Windows.Forms;

namespace Koran
{
	public static class KeysHelper
	{
		/// <summary>
		/// True для клавиш, которые остаются браузеру: нажатых вместе с Control или Alt.
		/// </summary>
		public static bool FilterKeys(PreviewKeyDownEventArgs e)
		{
			return e.Control || e.Alt;
		}
	}
}
