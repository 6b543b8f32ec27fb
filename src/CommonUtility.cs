/*
 * Builds database connection strings from a hashtable whose keys are the product name plus a
 * digit, and runs external command-line tools, judging their success from what they print.
 * GetDBConnStr reads the database type under key "1" and hands off to the SQL Server or Oracle
 * builder. Each builder also returns a copy for logging, with the password replaced by
 * GetPasswordForLog. CallProcessWithOutput drains both output pipes through ReadStream, writes the
 * command, its logged arguments and both outputs through LogHelper, then scans the output for
 * failure phrases. ReadFileContent loads a file's lines as one string.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Data.SqlClient;

namespace UpgradeTool
{
    public class CommonUtility
    {

        /// <summary>
        /// 返回连接字符串
        /// </summary>
        /// <param name="hsConn">数据库连接信息</param>
        public static string GetDBConnStr(string productName, Hashtable hsConn ,out string connStrForLog)
        {
            string strReturn = string.Empty;

            // Any type value other than the SQL Server one falls through to the Oracle builder; a
            // missing key throws when ToString is called on null, and a non-numeric value makes
            // Convert.ToInt32 throw.
            int dbType = Convert.ToInt32(hsConn[productName + "1"].ToString());

            if (dbType == (int)DBType.SqlServer)
            {
                strReturn = GetSqlServerConnStr(productName, hsConn, out connStrForLog);
            }
            else
            {
                strReturn = GetOracleConnStr(productName, hsConn, out connStrForLog);
            }

            return strReturn;
        }

        /// <summary>
        /// 返回SqlServer连接字符串
        /// </summary>
        /// <param name="hsConn">数据库连接信息</param>
        public static string GetSqlServerConnStr(string productName, Hashtable hsConn ,out string connStrForLog)
        {    
            const string strConnSQL = "server={0}; database={1}; User ID={2}; Password={3}";

            // Keys 2 to 5 hold server, database, user and password, so product "P" with P2 = "srv"
            // and P3 = "db" yields "server=srv; database=db; User ID=...".
            string dbserver = hsConn[productName + "2"].ToString();
            string dbname = hsConn[productName + "3"].ToString();            
            string dbuser = hsConn[productName + "4"].ToString();
            string dbpwd = hsConn[productName + "5"].ToString();
           
            // The log copy uses the same template, so it differs from the returned string only in
            // the password field.
            connStrForLog = string.Format(strConnSQL, dbserver, dbname, dbuser, GetPasswordForLog(dbpwd));
            return string.Format(strConnSQL, dbserver, dbname, dbuser, dbpwd);
        }

        /// <summary>
        /// 返回Oracle连接字符串
        /// </summary>
        /// <param name="hsConn">数据库连接信息</param>
        public static string GetOracleConnStr(string productName, Hashtable hsConn, out string connStrForLog)
        {
            const string strConnSQL = "server={0};UID={1};pwd={2}";

            // The Oracle string takes its server from key "3" and has no database part, so key "2"
            // is not read here.
            string dbserver = hsConn[productName + "3"].ToString();
            string dbuser = hsConn[productName + "4"].ToString();
            string dbpwd = hsConn[productName + "5"].ToString();
            
            connStrForLog = string.Format(strConnSQL, dbserver, dbuser, GetPasswordForLog(dbpwd));
            return string.Format(strConnSQL, dbserver, dbuser, dbpwd);
        }

        /// <summary>
        /// 调用EXE程序，返回是否执行成功
        /// </summary>
        /// <param name="fileName">.EXE路径</param>
        /// <param name="arguments">命令行参数</param>
        /// <param name="argumentsForLog">写入日志的命令行参数</param>
        public static bool CallProcessWithOutput(string fileName, string arguments = null, string argumentsForLog = null)
        {
            bool returnValue = false;
            string strOutput = string.Empty;
            string strError = string.Empty;

            Process p = new Process();

            FileInfo fileInfo = new FileInfo(fileName);
            // The working directory is the executable's own folder, so relative paths used by the
            // tool resolve there.
            p.StartInfo.WorkingDirectory = fileInfo.Directory.FullName;

            p.StartInfo.FileName = fileName;

            if (!string.IsNullOrWhiteSpace(arguments))
            {
                p.StartInfo.Arguments = arguments;
            }

            // Redirecting the standard streams requires UseShellExecute to be false.
            p.StartInfo.UseShellExecute = false;    

            p.StartInfo.CreateNoWindow = true;       
            p.StartInfo.RedirectStandardInput = true; 
            p.StartInfo.RedirectStandardOutput = true; 
            p.StartInfo.RedirectStandardError = true; 

            try
            {
                p.Start(); 
                // Standard error is read on another thread while standard output is read here, so
                // a tool that fills either pipe first cannot block.
                StreamReader sor = p.StandardOutput;
                Task<string> errorTask = Task.Run(() => ReadStream(p.StandardError));

                strOutput = ReadStream(sor);

                sor = p.StandardError;

                // Result blocks until the error reader finishes, which happens once the process
                // closes its error pipe.
                strError = errorTask.Result;

                p.WaitForExit(); 
                sor.Close();

                string continueExecuteMsg = "\r\n通过命令行方式执行。\r\n命令行：{0}。\r\n参数：{1}。\r\n输出信息为：{2}\r\n错误信息为：{3}";

                string msg = string.Format(continueExecuteMsg, fileName,
                    string.IsNullOrWhiteSpace(argumentsForLog) ? "(无)" : argumentsForLog,
                    string.IsNullOrWhiteSpace(strOutput) ? "(无)" : strOutput,
                    string.IsNullOrWhiteSpace(strError) ? "(无)" : strError);

                LogHelper.WriteLog(msg);

                // Only standard output is lower-cased and scanned; error text causes failure only
                // when standard output is empty.
                strOutput = strOutput.ToLower();
                // Example: output "(1 rows affected)" with no error passes; output "Msg 208, Level
                // 16" becomes "msg 208, level 16", matches "msg" and throws; empty output with
                // error text "x" also throws, because the inner test needs non-empty output.
                if (!string.IsNullOrEmpty(strOutput) || !string.IsNullOrEmpty(strError))
                {
                    // The markers are English, simplified Chinese and traditional Chinese failure
                    // phrases; "msg" and "error" match anywhere in the text, so any output
                    // containing those letters counts as failure.
                    if (!string.IsNullOrEmpty(strOutput) && strOutput.IndexOf("存取被拒") < 0
                        && strOutput.IndexOf("login failed") < 0
                        && strOutput.IndexOf("登录失败") < 0
                        && strOutput.IndexOf("登入失敗") < 0
                        && strOutput.IndexOf("already exists") < 0
                        && strOutput.IndexOf("已经存在") < 0
                        && strOutput.IndexOf("已經存在") < 0
                        && strOutput.IndexOf("msg") < 0
                        && strOutput.IndexOf("消息") < 0
                        && strOutput.IndexOf("error") < 0
                        && strOutput.IndexOf("错误") < 0
                        && strOutput.IndexOf("data source name not found and no default driver specified") < 0
                        && strOutput.IndexOf("未发现数据源名称并且未指定默认驱动程序") < 0)
                    {          
                        returnValue = true;    
                    }
                    else
                    {
                        // The thrown message is the full log text; the catch below wraps it, like
                        // a failure to start the process, in a generic exception that keeps it as
                        // InnerException.
                        throw new Exception(msg);
                    }
                }
                else
                {
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Execute database SQL statement or SQL files failed!\r\nPlease check the error logs for details in the log file(in [Upgrade] subdirectory of the installation directory)!", ex);
            }
            finally
            {
                // Close frees the process resources whether the tool passed, failed the scan or
                // could not start.
                p.Close();
            }

            return returnValue;
        }

        public static string GetPasswordForLog(string password)
        {
           // Returns the same mask whatever password is passed, so connection strings built for
           // the log never carry it.
           return "******";
        }

        public static string ReadFileContent(string filePath)
        {
            string sql = string.Empty;

            // A missing file is logged and yields an empty string rather than an exception.
            if (File.Exists(filePath))
            {
                // Joining with Environment.NewLine normalises line endings and drops any trailing
                // newline.
                sql = string.Join(Environment.NewLine, File.ReadAllLines(filePath));
            }
            else
            {
                LogHelper.WriteLog("File not exist: " + filePath);
            }

            return sql;
        }

        /// <summary>
        /// 读取Stream流
        /// </summary>
        /// <param name="sr">SR</param>
        /// <returns>返回流</returns>
        private static string ReadStream(StreamReader sr)
        {
            string result = string.Empty;
            // An empty stream gives a null first line, which the blank check skips. The first line
            // is kept untrimmed while later lines are trimmed. Blank lines are dropped and each
            // kept line is prefixed with a newline, so the lines "a", "" and " b " give newline,
            // "a", newline, "b".
            string line = sr.ReadLine();

            if (!string.IsNullOrWhiteSpace(line))
            {
                result += Environment.NewLine + line;
            }

            while (!sr.EndOfStream)
            {
                line = sr.ReadLine().Trim();

                if (!string.IsNullOrWhiteSpace(line))
                {
                    result += Environment.NewLine + line;
                }
            }
            return result;
        }
    }
}
