/*
 * Tests helpers without the forms: connection strings built from a product's connection table,
 * running a process and failing on its output, reading a missing file, appending to the day's log,
 * and splitting a UTF-16 .sqlx file into blocks through OracleDBUtility.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static UpgradeTool.Tests.Harness;

namespace UpgradeTool.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ConnectionStringFollowsTheDatabaseTypeAndTheLogCopyHidesThePassword()
        {
            // Keys are the product name plus 1 to 5, where 1 holds the database type as in DBType.
            // For SqlServer, 2 to 5 are server, database, user and password. For Oracle, the value
            // under 3 fills server= and 2 does not appear.
            Hashtable conn = new Hashtable
            {
                { "CRM1", "0" }, { "CRM2", "srv" }, { "CRM3", "crm" }, { "CRM4", "sa" }, { "CRM5", "secret" },
                { "ERP1", "1" }, { "ERP2", "" }, { "ERP3", "ORCL" }, { "ERP4", "scott" }, { "ERP5", "tiger" }
            };

            // The out string is the same connection string with the password replaced by six
            // asterisks, for writing to the log.
            Assert.Equal("server=srv; database=crm; User ID=sa; Password=secret", CommonUtility.GetDBConnStr("CRM", conn, out string sqlLog));
            Assert.Equal("server=srv; database=crm; User ID=sa; Password=******", sqlLog);
            // The Oracle form differs in layout: no spaces and UID/pwd instead of User
            // ID/Password.
            Assert.Equal("server=ORCL;UID=scott;pwd=tiger", CommonUtility.GetDBConnStr("ERP", conn, out string oracleLog));
            Assert.Equal("server=ORCL;UID=scott;pwd=******", oracleLog);
        }

        [Fact]
        public void ProcessOutputWithAFailureMarkerThrowsAndTheLogShowsOnlyTheMaskedArguments()
        {
            NewPackage(null);

            Assert.True(CommonUtility.CallProcessWithOutput("/bin/true"));
            // Writes 100,000 characters to stderr. Finishing within 30 seconds shows that a full
            // error pipe does not stall the process.
            Assert.True(Task.Run(() => CommonUtility.CallProcessWithOutput("/bin/sh", "-c \"printf '%0100000d' 0 >&2; echo done\"")).Wait(30000));
            // Output holding "Msg 50000" makes the call throw. The third argument is the masked
            // argument text that goes to the log in place of the real one.
            Exception ex = Assert.Throws<Exception>(() =>
                CommonUtility.CallProcessWithOutput("/bin/sh", "-c \"echo Msg 50000 error\" secret", "-c \"echo Msg 50000 error\" ******"));

            // The outer message is fixed, and the process output is carried in the inner
            // exception.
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

            // A missing file gives an empty string instead of an exception, and the log names its
            // path.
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

        /// <summary>Runs a UTF-16 .sqlx script through OracleDBUtility and returns the blocks it printed.</summary>
        static string RunSqlx(string file)
        {
            // The blocks are printed to Console.Out, so the console is redirected to a
            // StringWriter and restored in finally even when the assertion fails.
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
            return output.ToString();
        }

        [Fact]
        public void OracleSqlxFileRunsBlockByBlock()
        {
            string file = WriteFile("Database/upgrade.sqlx", "BEGIN\r\n-- first block\r\nINSERT INTO A VALUES (1);\r\nEND;\r\nCOMMIT;\r\n" +
                "UPDATE A\r\nSET X = 2;\r\ncommit;\r\nDELETE FROM B;\r\n", Encoding.Unicode);

            // Each block comes out as "BEGIN " … "END;" with CRLF turned into LF and the --
            // comment line dropped. The file's own BEGIN and END lines are not repeated, COMMIT in
            // either case closes a block, and the final DELETE without COMMIT still forms a block.
            Assert.Equal(string.Join(Environment.NewLine, "BEGIN INSERT INTO A VALUES (1);\nCOMMIT;\nEND;",
                "BEGIN UPDATE A\nSET X = 2;\ncommit;\nEND;", "BEGIN DELETE FROM B;\nEND;", ""), RunSqlx(file));
            // This statement spans 202 lines. Its expected block has COMMIT;END; with no newline
            // between them, unlike the short blocks above.
            string statement = "INSERT INTO A VALUES (\n" + string.Concat(Enumerable.Repeat("1,\n", 200)) + "1);\n";
            string longFile = WriteFile("Database/long.sqlx", statement.Replace("\n", "\r\n") + "COMMIT;\r\n", Encoding.Unicode);
            Assert.StartsWith("BEGIN " + statement + "COMMIT;END;" + Environment.NewLine, RunSqlx(longFile));
            // A missing file throws with a message that starts with "<<ERROR IN " followed by the
            // path.
            Exception ex = Assert.Throws<Exception>(() => new OracleDBUtility("ORCL", "scott", "tiger").ExecSQLFromFile(file + ".missing"));
            Assert.StartsWith("<<ERROR IN " + file + ".missing", ex.Message);
        }
    }
}
