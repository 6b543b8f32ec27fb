using System;
using System.Collections;
using System.IO;
using System.Text;
using Xunit;
using static UpgradeTool.Tests.Harness;

namespace UpgradeTool.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ConnectionStringFollowsTheDatabaseTypeAndTheLogCopyHidesThePassword()
        {
            Hashtable conn = new Hashtable
            {
                { "CRM1", "0" }, { "CRM2", "srv" }, { "CRM3", "crm" }, { "CRM4", "sa" }, { "CRM5", "secret" },
                { "ERP1", "1" }, { "ERP2", "" }, { "ERP3", "ORCL" }, { "ERP4", "scott" }, { "ERP5", "tiger" }
            };

            Assert.Equal("server=srv; database=crm; User ID=sa; Password=secret", CommonUtility.GetDBConnStr("CRM", conn, out string sqlLog));
            Assert.Equal("server=srv; database=crm; User ID=sa; Password=******", sqlLog);
            Assert.Equal("server=ORCL;UID=scott;pwd=tiger", CommonUtility.GetDBConnStr("ERP", conn, out string oracleLog));
            Assert.Equal("server=ORCL;UID=scott;pwd=******", oracleLog);
        }

        [Fact]
        public void ProcessOutputWithAFailureMarkerThrowsAndTheLogShowsOnlyTheMaskedArguments()
        {
            NewPackage(null);

            Assert.True(CommonUtility.CallProcessWithOutput("/bin/true"));
            Exception ex = Assert.Throws<Exception>(() =>
                CommonUtility.CallProcessWithOutput("/bin/sh", "-c \"echo Msg 50000 error\" secret", "-c \"echo Msg 50000 error\" ******"));

            Assert.StartsWith("Execute database SQL statement or SQL files failed!", ex.Message);
            Assert.Contains("Msg 50000 error", ex.InnerException.Message);
            Assert.Contains("******", Log());
            Assert.DoesNotContain("secret", Log());
        }

        [Fact]
        public void ReadFileContentOfAMissingFileIsEmptyAndLogged()
        {
            NewPackage(null);
            string missing = Path.Combine(InstallDir, "Database", "missing.sql");

            Assert.Equal(string.Empty, CommonUtility.ReadFileContent(missing));
            Assert.Contains("File not exist: " + missing, Log());
        }

        [Fact]
        public void WriteLogAppendsToTheDaysFileAndSeparatesLaterConnectionAttempts()
        {
            NewPackage(null);
            LogHelper.WriteLog("Try to connect DB: first");
            LogHelper.WriteLog("Try to connect DB: second");

            string[] lines = File.ReadAllLines(LogPath, Encoding.Default);
            Assert.EndsWith("Try to connect DB: first", lines[0]);
            Assert.StartsWith("-----", lines[lines.Length - 2]);
            Assert.EndsWith("Try to connect DB: second", lines[lines.Length - 1]);
        }

        [Fact]
        public void OracleSqlxFileRunsBlockByBlock()
        {
            string file = WriteFile("Database/upgrade.sqlx",
                "BEGIN\r\n-- first block\r\nINSERT INTO A VALUES (1);\r\nEND;\r\nCOMMIT;\r\nUPDATE A SET X = 2;\r\ncommit;\r\n", Encoding.Unicode);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.True(new OracleDBUtility("ORCL", "scott", "tiger").ExecSQLFromFile(file));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(new[] { "BEGIN INSERT INTO A VALUES (1);COMMIT;END;", "BEGIN UPDATE A SET X = 2;commit;END;" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            Exception ex = Assert.Throws<Exception>(() => new OracleDBUtility("ORCL", "scott", "tiger").ExecSQLFromFile(file + ".missing"));
            Assert.StartsWith("<<ERROR IN " + file + ".missing", ex.Message);
        }
    }
}
