// Stand-in for System.Data.OleDb.OleDbParameter, which Mono does not implement (it throws
// NotImplementedException): a positional query value for DBHelper.ExecuteDataSet. Inside namespace
// Koran this type is found before the one that "using System.Data.OleDb" brings in.
namespace Koran
{
	public class OleDbParameter
	{
		public object Value;

		public OleDbParameter(string name, object value)
		{
			Value = value;
		}
	}
}
