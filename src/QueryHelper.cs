using System.Collections.Specialized;

namespace Koran
{
	/// <summary>
	/// Разбор строки параметров вида "a=1&b=2".
	/// </summary>
	public class QueryHelper
	{
		private NameValueCollection values = new NameValueCollection();

		public QueryHelper(string query)
		{
			foreach (string part in query.Split('&'))
			{
				int i = part.IndexOf('=');
				if (i > 0)
					values[part.Substring(0, i)] = part.Substring(i + 1);
			}
		}

		/// <summary>
		/// Значение параметра или null, если его нет.
		/// </summary>
		public string this[string name]
		{
			get { return values[name]; }
			set { values[name] = value; }
		}
	}
}
