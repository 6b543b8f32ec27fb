/*
 * Runs a script through ExecuteSqlFile against the local server, then reads the rows back to check
 * where the batches were split.
 */
using System.Data;
using Xunit;
using static UpgradeTool.Tests.Harness;

namespace UpgradeTool.Tests
{
    public class SqlServerDBUtilityTests
    {
        [Fact]
        public void SqlFileRunsBatchByBatchAtLinesHoldingOnlyGo()
        {
            // The lines "go" and "  Go  " split batches, but GO inside the string literals does
            // not, so both 'GO' and 'x GO y' are inserted.
            string file = WriteFile("Database/batches.sql",
                "CREATE TABLE Batch (Name NVARCHAR(10))\r\ngo\r\nINSERT INTO Batch VALUES ('GO')\r\n  Go  \r\nINSERT INTO Batch VALUES ('x GO y')\r\n");
            SqlServerDBUtility db = new SqlServerDBUtility(SqlServerStandIn.ConnStr("Batches"));

            Assert.True(db.ExecuteSqlFile(file));

            DataTable rows = db.ExecuteQuery("SELECT Name FROM Batch ORDER BY Name").Tables[0];
            Assert.Equal(new object[] { "GO", "x GO y" }, new[] { rows.Rows[0][0], rows.Rows[1][0] });
        }
    }
}
