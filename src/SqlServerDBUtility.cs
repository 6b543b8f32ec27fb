/*
 * Runs SQL against SQL Server through one SqlConnection that is created once and reused by every
 * call. ExecuteSqlNonQuery and ExecuteSqlFile open that connection themselves and close it in a
 * finally block, so a failing statement passes its exception to the caller but still leaves the
 * connection closed. ExecuteQuery leaves opening to the data adapter. A script file is cut into
 * batches by the GO regex, and each non-blank batch then runs in order on the same open
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace UpgradeTool
{
    internal class SqlServerDBUtility
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="linkSQL">连接字符串，如 server=...; database=...; User ID=...; Password=...</param>
        public SqlServerDBUtility(string linkSQL)
        {
            // Only the connection object is built here; nothing is opened until a method runs.
            sqlConn = new SqlConnection(linkSQL);
        }

        /// <summary>
        /// 执行单条SQL语句，执行完成返回true
        /// </summary>
        /// <param name="sql">要执行的SQL语句</param>
        public bool ExecuteSqlNonQuery(string sql)
        {
            // The method never returns false: it returns true when the statement runs, and any
            // error reaches the caller as an exception.
            try
            {
                sqlConn.Open();
                new SqlCommand(sql, sqlConn).ExecuteNonQuery();
                return true;
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// 执行查询，每个结果集对应一个表
        /// </summary>
        /// <param name="sql">查询语句</param>
        public DataSet ExecuteQuery(string sql)
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter sda = new SqlDataAdapter(new SqlCommand(sql, sqlConn)))
            {
                // Fill opens the closed connection and closes it again, and it adds one DataTable
                // per result set, so Tables[0] is the first.
                sda.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// 读SQL文件，按只含GO的行分批执行
        /// </summary>
        /// <param name="filePath">SQL文件路径</param>
        public bool ExecuteSqlFile(string filePath)
        {
            // Example: "A\r\nGO\r\nB" matches "GO\r" and splits into "A\r\n" and "\nB". A GO
            // inside a statement such as 'x GO y' is not a split point, because the match must
            // cover the whole line.
            string[] batches = GO.Split(CommonUtility.ReadFileContent(filePath));
            try
            {
                sqlConn.Open();
                foreach (string batch in batches)
                {
                    // Blank pieces, such as the "\n" left after a trailing GO line, are skipped so
                    // that no empty command is sent.
                    if (!string.IsNullOrWhiteSpace(batch))
                    {
                        new SqlCommand(batch, sqlConn).ExecuteNonQuery();
                    }
                }
                // Reached only after every batch has run; the first batch that fails throws, and
                // the batches after it never run.
                return true;
            }
            finally
            {
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Case-insensitive and multiline, so it matches any line holding only GO with optional
        /// spaces or tabs, plus an optional \r before the line end.
        /// </summary>
        private static readonly Regex GO = new Regex(@"^[ \t]*GO[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private SqlConnection sqlConn = null;
    }
}
