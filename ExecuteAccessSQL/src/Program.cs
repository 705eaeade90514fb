/*
 * Runs one fixed Access SQL update through an ODBC data source and prints the outcome to the
 * console. Main builds a DBHelper and passes the statement to Execute. Execute opens a connection
 * and runs the statement as a non-query. It returns "Success" or the exception text, so failures
 * are printed rather than thrown.
 */
using System;
using System.Data.Odbc;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace ExecuteAccessSQL
{
    public class DBHelper
    {
        /// <summary>
        /// Names an ODBC data source that must be configured on the machine; the code holds no
        /// driver or file path.
        /// </summary>
        public const string OdbcBwDbConString = @"Dsn=bwdb_Access";

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql"></param>
        public string Execute(string sql)
        {
            try
            {
                using (var con = new OdbcConnection(OdbcBwDbConString))
                {
                    con.Open();
                    new OdbcCommand(sql, con).ExecuteNonQuery();
                    con.Close();
                    con.Dispose();
                    return "Success";
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            DBHelper db = new DBHelper();
            // Drops one trailing slash from DeviceText1 on matching rows: "a/b/" has length 4, so
            // mid(…,1,3) leaves "a/b".
            System.Console.WriteLine(db.Execute(@"update pDevice set DeviceText1=mid(DeviceText1,1,len(DeviceText1)-1) where Right(DeviceText1,1)='/'"));
        }
    }
}
