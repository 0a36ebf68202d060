using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Koran
{
    /// <summary>
    /// Доступ к базе данных data\koran.db (SQLite).
    /// </summary>
    public class DBHelper
    {
        static Regex topRegex = new Regex( @"^\s*SELECT\s+TOP\s+([0-9]+)\s+(.*)$",
            RegexOptions.Compiled|RegexOptions.Singleline|RegexOptions.IgnoreCase );

        public static string DataDir
        {
            get { return PathHelper.MapPath( "data" ); }
        }

        public static DataSet ExecuteDataSet( string select )
        {
            return ExecuteDataSet( select, new OleDbParameter[0] );
        }

        /// <summary>
        /// The parameters' values are bound to the "?" marks in their order.
        /// </summary>
        public static DataSet ExecuteDataSet( string select, OleDbParameter[] parameters )
        {
            // SQLite has no "SELECT TOP n ...": it is run as "SELECT ... LIMIT n".
            select = topRegex.Replace( select, "SELECT $2 LIMIT $1" );

            DataSet ds = new DataSet();
            using( SqliteConnection connection = new SqliteConnection(
                "Data Source=" + Path.Combine( DataDir, "koran.db" ) + ";Version=3" ) )
            {
                connection.Open();
                using( SqliteCommand command = new SqliteCommand( select, connection ) )
                {
                    foreach( OleDbParameter parameter in parameters )
                        command.Parameters.Add( new SqliteParameter { Value = parameter.Value } );

                    new SqliteDataAdapter( command ).Fill( ds );
                }
            }

            return ds;
        }
    }
}
