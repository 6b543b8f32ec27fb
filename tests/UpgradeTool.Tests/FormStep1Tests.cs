/*
 * Checks how FormStep1 starts. It must show one tab per product from ManualConfig.xml, and its
 * server box must be read-only only for the Oracle product. Without ManualConfig.xml the program
 * must log the problem and end.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static UpgradeTool.Tests.Harness;

namespace UpgradeTool.Tests
{
    public class FormStep1Tests
    {
        /// <summary>
        /// Two products with different DBType, CRM on SqlServer and ERP on Oracle, so that
        /// switching tabs shows both layouts.
        /// </summary>
        const string TwoProducts =
            "<DBFileList><Product Name='CRM' DBType='SqlServer'><File Name='Database/01.sql' /></Product>" +
            "<Product Name='ERP' DBType='Oracle'><File Name='Database/02.sql' /></Product></DBFileList>";

        [Fact]
        public void StartShowsOneTabPerProductAndOracleServerIsReadOnly()
        {
            NewPackage(TwoProducts);
            string title = null, tabs = null;
            bool sqlServerReadOnly = true, oracleReadOnly = false, oracleChecked = false;
            RunProgram(On<FormStep1>(form =>
            {
                title = form.Text;
                TabControl tabProduct = Get<TabControl>(form, "tabProduct");
                tabs = string.Join(",", new[] { tabProduct.TabPages[0].Text, tabProduct.TabPages[1].Text });
                sqlServerReadOnly = Get<TextBox>(form, "txtDBServer").ReadOnly;
                // Selecting the ERP tab must make the server box read-only and check radioOrcl.
                tabProduct.SelectedIndex = 1;
                oracleReadOnly = Get<TextBox>(form, "txtDBServer").ReadOnly;
                oracleChecked = Get<RadioButton>(form, "radioOrcl").Checked;
                Click(form, "btnClose");
            }));

            Assert.Equal("Database and Configuration Upgrade", title);
            Assert.Equal("CRM,ERP", tabs);
            Assert.False(sqlServerReadOnly);
            Assert.True(oracleReadOnly);
            Assert.True(oracleChecked);
        }

        [Fact]
        public void MissingManualConfigIsLoggedAndTheProgramEnds()
        {
            // NewPackage(null) writes no ManualConfig.xml. RunProgram with no steps only waits for
            // the entry point to return, and every form left open afterwards must be disposed.
            NewPackage(null);
            RunProgram();

            Assert.Contains("The config file does not exist.", Log());
            Assert.All(Application.OpenForms.Cast<Form>(), form => Assert.True(form.IsDisposed));
        }
    }
}
