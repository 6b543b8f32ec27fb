/*
 * Drives the whole program through FormStep1 and FormStep2 against the local server that
 * SqlServerStandIn starts. The tests cover the connection test, running a product's script batch
 * by batch, reporting a failing statement, and skipping the database stage. Each test writes a
 * package with NewPackage, then RunProgram replays its steps in order: form actions through On and
 * message-box answers through Answer, whose texts end up in Messages. AlterSp is private, so it is
 * called through reflection on a FormStep2 that is never shown.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static UpgradeTool.Tests.Harness;

namespace UpgradeTool.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Builds the ManualConfig.xml body for one SqlServer product, CRM, that runs
        /// Database/&lt;database&gt;.sql, with empty ConfigSetting and DependyFilesList sections.
        /// </summary>
        static string Manual(string database) =>
            "<DBFileList><Product Name='CRM' DBType='SqlServer'><File Name='Database/" + database + ".sql' /></Product></DBFileList>" +
            "<ConfigSetting /><DependyFilesList />";

        [Fact]
        public void NextTestsTheConnectionAndOpensUpgradeMainWithIt()
        {
            NewPackage(Manual("Connect"));
            bool validDB = false;
            // Valid credentials pass the connection test and open FormStep2, whose BolIsValidDB is
            // read before Close. The only message box is the quit question, answered with OK.
            RunProgram(
                On<FormStep1>(form =>
                {
                    Type(form, SqlServerStandIn.Server, "Connect", SqlServerStandIn.User, SqlServerStandIn.Password);
                    Click(form, "btnNext");
                }),
                On<FormStep2>(form =>
                {
                    validDB = form.BolIsValidDB;
                    Click(form, "btnClose");
                }),
                Answer("OK"));

            Assert.True(validDB);
            Assert.Contains("DB connect test success!", Log());
            Assert.Equal(new[] { "Are you sure to quit?" }, Messages);
        }

        [Fact]
        public void WrongPasswordAsksToGoOnAndEmptyServerIsRefused()
        {
            NewPackage(Manual("Connect"));
            // A wrong password shows the server's login error and then the continue question, and
            // Cancel keeps FormStep1 open. An empty server is refused with its own message.
            RunProgram(
                On<FormStep1>(form =>
                {
                    Type(form, SqlServerStandIn.Server, "Connect", SqlServerStandIn.User, "wrong");
                    Click(form, "btnNext");
                }),
                Answer("OK"),
                Answer("Cancel"),
                On<FormStep1>(form =>
                {
                    Type(form, "", "Connect", SqlServerStandIn.User, SqlServerStandIn.Password);
                    // Deleting the log at this point lets the last assertion show that the
                    // empty-server attempt wrote nothing.
                    File.Delete(LogPath);
                    Click(form, "btnNext");
                }),
                Answer("OK"),
                On<FormStep1>(form => Click(form, "btnClose")));

            Assert.Contains("Login failed for user 'sa'.", Messages[0]);
            Assert.Equal("Connect to database failed!\r\nAre you sure to continue the next step?", Messages[1]);
            Assert.Equal("Please input Database Server.", Messages[2]);
            Assert.Equal(string.Empty, Log());
        }

        /// <summary>
        /// Fills the connection boxes with the local server's credentials for the given database,
        /// then moves on to FormStep2.
        /// </summary>
        static Step TypeAndNext(string database) => On<FormStep1>(form =>
        {
            Type(form, SqlServerStandIn.Server, database, SqlServerStandIn.User, SqlServerStandIn.Password);
            Click(form, "btnNext");
        });

        [Fact]
        public void UpgradeMainRunsTheScriptBatchByBatchOnTheProductsDatabase()
        {
            NewPackage(Manual("Upgrade"), "Database/Upgrade.sql",
                "CREATE TABLE Company (Id INT, Name NVARCHAR(50))\r\nGO\r\nINSERT INTO Company VALUES (1, 'ACME')\r\nGO\r\n");
            // Next on FormStep2 runs the stages. With one script and nothing else, the only box is
            // the success text, which starts with CRLF.
            RunProgram(TypeAndNext("Upgrade"), On<FormStep2>(form => Click(form, "btnNext")), Answer("OK"));

            Assert.Equal(new[] { "\r\nTask finished successfully." }, Messages);
            // A .tmp copy of the script is written beside it; its first two bytes are the UTF-16
            // little-endian byte order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(Path.Combine(InstallDir, "Database/Upgrade.sql.tmp")).Take(2));
            // A fresh SqlServerDBUtility reads the row back, which shows that both batches ran on
            // the product's database.
            DataTable rows = new SqlServerDBUtility(SqlServerStandIn.ConnStr("Upgrade")).ExecuteQuery("SELECT Name FROM Company").Tables[0];
            Assert.Equal("ACME", rows.Rows[0][0]);
        }

        [Fact]
        public void FailingStatementFailsTheDatabaseStageAndIsLogged()
        {
            NewPackage(Manual("UpgradeFail"), "Database/UpgradeFail.sql", "INSERT INTO Missing VALUES (1)\r\n");
            // Three boxes are answered in turn, but only the first, the continue question, is
            // checked. The log must name the failing file and hold the server's error text.
            RunProgram(TypeAndNext("UpgradeFail"), On<FormStep2>(form => Click(form, "btnNext")),
                Answer("Cancel"), Answer("Cancel"), Answer("OK"));

            Assert.Equal("Execute database files failed!\r\nAre you sure to continue the next step?", Messages[0]);
            Assert.Contains("Database/UpgradeFail.sql Executed fail.", Log());
            Assert.Contains("no such table: Missing", Log());
        }

        [Fact]
        public void SkipDatabaseUpgradeRunsNoDatabaseFile()
        {
            NewPackage(Manual("Skip"), "Database/Skip.sql", "CREATE TABLE Skipped (Id INT)\r\n");
            bool productsVisible = true;
            RunProgram(
                On<FormStep1>(form =>
                {
                    // Checking chkSkipDB hides the product tabs. The script then never runs, so no
                    // .tmp copy appears.
                    Get<CheckBox>(form, "chkSkipDB").Checked = true;
                    productsVisible = Get<TabControl>(form, "tabProduct").Visible;
                    Click(form, "btnNext");
                }),
                On<FormStep2>(form => Click(form, "btnNext")),
                Answer("OK"));

            Assert.False(productsVisible);
            Assert.Equal(new[] { "\r\nTask finished successfully." }, Messages);
            Assert.False(File.Exists(Path.Combine(InstallDir, "Database/Skip.sql.tmp")));
        }

        [Fact]
        public void AlterSpTurnsCreateIntoAlterAndDropIntoSelect()
        {
            // AlterSp is reached by reflection on a FormStep2 instance that is never shown and is
            // disposed at the end.
            FormStep2 form = new FormStep2();

            // CREATE PROCEDURE with any spacing or case, and create proc, both become "alter
            // proc". DROP PROC becomes "select 1", and other statements come back unchanged.
            Assert.Equal("alter proc dbo.GetCompany AS", Call(form, "AlterSp", "CREATE  PROCEDURE dbo.GetCompany AS"));
            Assert.Equal("alter proc dbo.GetCompany", Call(form, "AlterSp", "create proc dbo.GetCompany"));
            Assert.Equal("select 1", Call(form, "AlterSp", "DROP PROC dbo.GetCompany"));
            Assert.Equal("CREATE TABLE Company (Id INT)", Call(form, "AlterSp", "CREATE TABLE Company (Id INT)"));
            form.Dispose();
        }
    }
}
