/*
 * Appends timestamped text to a per-day log file in the application's base folder, opening,
 * writing and closing the file on each call; the exception overload logs ex.ToString().
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace UpgradeTool
{
    public class LogHelper
    {
        /// <summary>
        /// 写日志，所有日志文本放在一个文件夹，不同日期存放在不同文件
        /// </summary>
        public static void WriteLog(string logInfo)
        {
            string folderPath = AppDomain.CurrentDomain.BaseDirectory;
            // One file per day, named from the date in yyyyMMdd form, so every call on the same
            // day appends to the same file.
            string fileName = folderPath + DateTime.Now.ToString("yyyyMMdd") + ".Log";

            // Connection-attempt messages get blank lines and a dashed separator only when the
            // file already exists, so a day's first entry does not start with one.
            if(logInfo.IndexOf("Try to connect DB") != -1 && File.Exists(fileName))
            {
                logInfo = "\r\n\r\n\r\n\r\n\r\n\r\n--------------------------------------------------------------------------\r\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss  ") + logInfo;
            }
            else
            {
                logInfo = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss  ") + logInfo;
            }
            FileStream fs;
            StreamWriter sw;
            // FileMode.Append creates the file when missing and writes at its end.
            fs = new FileStream(fileName, FileMode.Append);
            sw = new StreamWriter(fs, Encoding.Default);

            try
            {
                sw.WriteLine(logInfo);
                sw.Flush();
                sw.Close();
            }
            finally
            {               
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
        }

        public static void WriteLog(Exception ex)
        {
            // ToString includes the type, message, stack trace and inner exceptions, so wrapped
            // failures are logged in full.
            string content = ex.ToString();
            WriteLog(content);
        }
    }
}
