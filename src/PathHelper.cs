using System;
using System.IO;

namespace Koran
{
	/// <summary>
	/// Пути к файлам программы.
	/// </summary>
	public static class PathHelper
	{
		/// <summary>
		/// Полный путь к файлу в папке программы; "\" заменяется разделителем системы, "?query" остаётся.
		/// </summary>
		public static string MapPath(string rel)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rel.Replace('\\', Path.DirectorySeparatorChar));
		}

		public static string LoadFile(string rel)
		{
			return File.ReadAllText(MapPath(rel));
		}

		public static string LoadHtml(string name)
		{
			return LoadFile(@"html\" + name + ".html");
		}
	}
}
