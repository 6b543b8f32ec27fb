using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using Oracle.DataAccess;
using Oracle.DataAccess.Client;

namespace UpgradeTool
{
    internal class OracleDBUtility
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public OracleDBUtility()
            : this("FLOWER_EPR", "FLOWER", "<password>")
        {
        }

        public OracleDBUtility(string DBname, string userName, string pwd)
        {
            string startSQL = "Data Source={0};User Id={1};Password={2};";
            oraConn = new OracleConnection(string.Format(startSQL, DBname, userName, pwd));
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="linkSQL">连接字符串，如 Data Source=...;User Id=...;Password=...</param>
        public OracleDBUtility(string linkSQL)
        {
            if (!string.IsNullOrEmpty(linkSQL))
                oraConn = new OracleConnection(linkSQL);
        }
        /// <summary>
        /// 读输入文件里的SQL语句执行相应的操作
        /// </summary>
        /// <param name="FilePath">SQL文件路径</param>
        public bool ExecSQLFromFile(string FilePath)
        {
            bool result = false;
            FileStream objFileStream = null;
            StreamReader objStreamReader = null;
            int LineCount = 0;
            try
            {
                objFileStream = new FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The file is read as UTF-16 (Encoding.Unicode). Scripts saved in another encoding
                // come out garbled.
                objStreamReader = new StreamReader(objFileStream, System.Text.Encoding.Unicode);
                string line = objStreamReader.ReadLine();
                int index = 0;
                int commitCount = 0;
                StringBuilder strAll = new StringBuilder();

                while (line != null)
                {
                    // Lines starting with BEGIN or END; are dropped, because each batch is wrapped
                    // in its own BEGIN ... END; block below.
                    if (line.Trim().ToUpper().StartsWith(BEGIN) || line.Trim().ToUpper().StartsWith(END))
                        line = "";
                    // Only lines starting with "--" are cleared. Trailing comments after code stay
                    // in place.
                    if (line.StartsWith(COMMENT))
                    {
                        index = line.IndexOf(COMMENT);
                        if (index > -1)
                            line = line.Substring(0, index);
                    }
                    if (line != "")
                    {
                        // Each line ends with a line feed, so a statement spread over several
                        // lines keeps the breaks between its words.
                        strAll.Append(line).Append('\n');
                        commitCount++;
                        // Once more than 200 non-empty lines build up, a COMMIT; is forced and the
                        // batch is flushed at the next line that ends a statement.
                        if (commitCount > 200 && line.TrimEnd().EndsWith(";"))
                        {
                            line = COMMIT;
                            strAll.Append(line);
                        }
                    }
                    // Lines left after the last COMMIT; run as a block of their own at the end
                    // of the file.
                    if (line.Trim().ToUpper() == COMMIT || (objStreamReader.EndOfStream && strAll.Length > 0))
                    {
                        // Example: lines "A;" and "COMMIT;" run as "BEGIN A;\nCOMMIT;\nEND;".
                        strAll.Insert(0, "BEGIN ");
                        strAll.Append(END);
                        ExecuteSingleSQL(strAll.ToString());
                        Console.WriteLine(strAll.ToString());

                        strAll.Remove(0, strAll.Length);
                        commitCount = 0;
                    }
                    LineCount++;
                    line = objStreamReader.ReadLine();
                }
                result = true;
            }
            catch (System.Exception e)
            {
                // LineCount counts lines already processed, so it points just before the failing
                // line.
                throw new System.Exception("<<ERROR IN " + FilePath + " :LINE--> " + LineCount + ">>" + e.ToString());
            }
            finally
            {
                if (objStreamReader != null)
                    objStreamReader.Close();
            }
            return result;
        }
        /// <summary>
        /// 执行单条SQL语句
        /// </summary>
        /// <param name="sql">要执行的SQL语句</param>
        public bool ExecuteSingleSQL(string sql)
        {
            try
            {
                if (oraConn != null)
                {
                    if (oraConn.State == System.Data.ConnectionState.Closed)
                    {
                        oraConn.Open();
                    }
                    OracleCommand oraCmd = new OracleCommand(sql, oraConn);
                    oraCmd.ExecuteNonQuery();
                    return true;
                }
                // False means the connection was never built, because an empty connection string
                // was given.
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Execute database SQL statement or SQL files failed!\r\nPlease check the error logs for details in the log file(in [Upgrade] subdirectory of the installation directory)!", ex);
            }
            finally
            {
                // The connection is closed after every statement, failed or not, so each batch
                // opens the connection again.
                if (oraConn != null)
                    oraConn.Close();
            }
        }
        private const string COMMIT = "COMMIT;";
        private const string COMMENT = "--";
        private const string BEGIN = "BEGIN";
        private const string END = "END;";
        private Oracle.DataAccess.Client.OracleConnection oraConn = null;
    }
}
