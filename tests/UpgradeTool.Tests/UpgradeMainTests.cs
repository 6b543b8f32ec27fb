/*
 * Covers FormStep2: how it is reached, its close confirmation, its task tree, and the three stages
 * that Next runs. The stages are database files, configuration nodes applied to Config/app.config,
 * and dependency programs. One test checks how FormStep1 keeps each tab's password. Most tests use
 * a CRM product without database files, so FormStep1 never appears, then drive FormStep2 with Next
 * steps and message-box answers. Afterwards they read back app.config, the log or Messages.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static UpgradeTool.Tests.Harness;

namespace UpgradeTool.Tests
{
    public class UpgradeMainTests
    {
        /// <summary>
        /// A SqlServer product with no File entries. With it, the program opens FormStep2 directly.
        /// </summary>
        const string NoDatabaseFile = "<DBFileList><Product Name='CRM' DBType='SqlServer' /></DBFileList>";

        /// <summary>
        /// Wraps node entries for Config/app.config of product CRM in a ConfigSetting section.
        /// </summary>
        static string Config(string nodes) =>
            "<ConfigSetting><Product Name='CRM'><File Name='Config/app.config'>" + nodes + "</File></Product></ConfigSetting>";

        /// <summary>
        /// Clicks Next on FormStep2 as soon as it is visible.
        /// </summary>
        static Step Next() => On<FormStep2>(form => Click(form, "btnNext"));

        static XmlDocument AppConfig()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(InstallDir, "Config/app.config"));
            return doc;
        }

        [Fact]
        public void PasswordTypedOnEachTabStaysWithItsProduct()
        {
            NewPackage("<DBFileList><Product Name='CRM' DBType='SqlServer'><File Name='Database/01.sql' /></Product>" +
                "<Product Name='HR' DBType='SqlServer'><File Name='Database/02.sql' /></Product></DBFileList>");
            string[] seen = new string[3];
            RunProgram(On<FormStep1>(form =>
            {
                TabControl tabs = Get<TabControl>(form, "tabProduct");
                TextBox password = Get<TextBox>(form, "txtPassword");
                Type(form, "server1", "db1", "user1", "one");
                tabs.SelectedIndex = 1;
                seen[0] = password.Text;
                Type(form, "server2", "db2", "user2", "two");
                tabs.SelectedIndex = 0;
                seen[1] = password.Text;
                tabs.SelectedIndex = 1;
                seen[2] = password.Text;
                Click(form, "btnClose");
            }));

            // The second tab starts with an empty password, and each tab gets back the password
            // typed on it when it is selected again.
            Assert.Equal(new[] { "", "one", "two" }, seen);
        }

        [Fact]
        public void NoDatabaseFileOpensUpgradeMainDirectly()
        {
            NewPackage(NoDatabaseFile + "<ConfigSetting /><DependyFilesList />");
            bool stepOneShown = true;
            RunProgram(
                On<FormStep2>(form =>
                {
                    // Read inside FormStep2's step to confirm that FormStep1 is not visible at
                    // that moment.
                    stepOneShown = Application.OpenForms.OfType<FormStep1>().Any(f => f.Visible);
                    Click(form, "btnClose");
                }),
                Answer("OK"));

            Assert.False(stepOneShown);
        }

        [Fact]
        public void CloseOnUpgradeMainAsksAndCancelKeepsItOpen()
        {
            NewPackage(NoDatabaseFile + "<ConfigSetting /><DependyFilesList />");
            bool openAfterCancel = false;
            // Cancel on the quit question keeps FormStep2 open; the second close is confirmed with
            // OK.
            RunProgram(
                On<FormStep2>(form => Click(form, "btnClose")),
                Answer("Cancel"),
                On<FormStep2>(form =>
                {
                    openAfterCancel = !form.IsDisposed;
                    Click(form, "btnClose");
                }),
                Answer("OK"));

            Assert.Equal(new[] { "Are you sure to quit?", "Are you sure to quit?" }, Messages);
            Assert.True(openAfterCancel);
        }

        [Fact]
        public void TaskTreeListsDatabaseFilesConfigurationNodesAndDependencyFiles()
        {
            NewPackage("<DBFileList><Product Name='CRM' DBType='SqlServer'><File Name='Database/01.sql' /></Product></DBFileList>" +
                Config("<Node Condition='/configuration/appSettings' OperateType='appendChild' />") +
                "<DependyFilesList><File Name='Tools/setup.sh' /></DependyFilesList>");
            string[] tree = null;
            RunProgram(
                On<FormStep1>(form =>
                {
                    // Skipping the database stage reaches FormStep2 without any connection.
                    Get<CheckBox>(form, "chkSkipDB").Checked = true;
                    Click(form, "btnNext");
                }),
                On<FormStep2>(form =>
                {
                    TreeView view = Get<TreeView>(form, "trvTaskList");
                    // Root 0 is Database Files, then the product, then the file. Under root 1, the
                    // file sits two levels down and its condition one level below that. Root 2 is
                    // Dependency Files, then the file.
                    tree = new[]
                    {
                        view.Nodes[0].Text + "/" + view.Nodes[0].Nodes[0].Text + "/" + view.Nodes[0].Nodes[0].Nodes[0].Text,
                        view.Nodes[1].Nodes[0].Nodes[0].Text + " " + view.Nodes[1].Nodes[0].Nodes[0].Nodes[0].Text,
                        view.Nodes[2].Text + "/" + view.Nodes[2].Nodes[0].Text
                    };
                    Click(form, "btnClose");
                }),
                Answer("OK"));

            Assert.Equal(new[]
            {
                "Database Files/CRM/Database/01.sql",
                "Config/app.config /configuration/appSettings",
                "Dependency Files/Tools/setup.sh"
            }, tree);
        }

        [Fact]
        public void EditableParameterStopsTheRunAndNextAppliesTheTypedValue()
        {
            // An update of Mode's value whose parameter has Enabled='Y'. The first Next stops with
            // one TextBox in panelParam showing Live, and the second Next writes the value typed
            // there.
            NewPackage(NoDatabaseFile + Config(
                "<Node Condition=\"/configuration/appSettings/add[@key='Mode']\" OperateType='update' NewNodeName=''>" +
                "<Parameters><Parameter Name='value' Desc='Mode' Value='Live' Enabled='Y' /></Parameters></Node>") +
                "<DependyFilesList />",
                "Config/app.config", "<configuration><appSettings><add key='Mode' value='Test' /></appSettings></configuration>");
            string shown = null;
            RunProgram(
                Next(),
                On<FormStep2>(form =>
                {
                    // Single also checks that exactly one parameter box is shown.
                    TextBox box = Get<Panel>(form, "panelParam").Controls.OfType<TextBox>().Single();
                    shown = box.Text;
                    box.Text = "Production";
                    Click(form, "btnNext");
                }),
                Answer("OK"));

            Assert.Equal("Live", shown);
            Assert.Equal(new[] { "Task finished successfully." }, Messages);
            Assert.Equal("Production", AppConfig().SelectSingleNode("//add[@key='Mode']/@value").Value);
        }

        [Fact]
        public void ConfigurationNodesAreChangedByTheirOperateType()
        {
            // Template slots: {0} is the condition XPath, {1} the OperateType, {2} NewNodeName,
            // {3} the Parameters, and {4} an extra InnerText or InnerXml child.
            string node = "<Node Condition=\"{0}\" OperateType='{1}' NewNodeName='{2}'><Parameters>{3}</Parameters>{4}</Node>";
            // Every parameter has Enabled='N', so no box stops the run, and one Next applies all
            // the nodes.
            string param = "<Parameter Name='{0}' Desc='{0}' Value='{1}' Enabled='N' />";
            // Nodes apply in this order; the insertBefore and insertAfter lines run after Old has
            // been deleted.
            string nodes = string.Join("",
                string.Format(node, "/configuration/appSettings/add[@key='Mode']", "update", "", string.Format(param, "value", "Live"), ""),
                string.Format(node, "/configuration/appSettings/add[@key='Paths']", "updateAppend", "", string.Format(param, "value", ";b"), ""),
                string.Format(node, "/configuration/cache", "updateAppend", "", string.Format(param, "size", ";64"), ""),
                string.Format(node, "/configuration/appSettings/add[@key='Old']", "delete", "", "", ""),
                string.Format(node, "/configuration/modules", "appendChild", "module", string.Format(param, "name", "Auth"), ""),
                string.Format(node, "/configuration/modules", "appendChild", "module", string.Format(param, "name", "Auth"), ""),
                string.Format(node, "/configuration/appSettings/add[@key='Middle']", "insertBefore", "add", string.Format(param, "key", "Before"), ""),
                string.Format(node, "/configuration/appSettings/add[@key='Mode']", "insertAfter", "add", string.Format(param, "key", "After"), ""),
                string.Format(node, "/configuration/logging/level", "update", "", "", "<InnerText Name='level' Desc='Level' Value='debug' Enabled='N' />"),
                string.Format(node, "/configuration/logging", "appendChild", "targets", "", "<InnerXml Name='targets' Desc='Targets' Enabled='N'><target name='file' /></InnerXml>"),
                string.Format(node, "/configuration/features/feature", "append", "", "", "<InnerText Name='feature' Desc='Feature' Value='on' Enabled='N' />"),
                string.Format(node, "/configuration/namespaceURI:site/namespaceURI:host", "update", "",
                    string.Format(param, "namespaceURI", "urn:site") + string.Format(param, "name", "h2"), ""));
            // features appears twice and has no feature child, cache has no size attribute, and
            // site declares its own default namespace.
            NewPackage(NoDatabaseFile + Config(nodes) + "<DependyFilesList />", "Config/app.config",
                "<configuration><appSettings><add key='Mode' value='Test' /><add key='Paths' value='a' /><add key='Old' value='x' />" +
                "<add key='Middle' value='m' /></appSettings><modules /><logging><level>info</level></logging>" +
                "<features /><features /><site xmlns='urn:site'><host name='h' /></site><cache /></configuration>");
            // One Next runs every stage, then the success box is answered.
            RunProgram(Next(), Answer("OK"));

            XmlDocument doc = AppConfig();
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "urn:site");
            // Only the success text matters here, so surrounding whitespace is trimmed.
            Assert.Equal(new[] { "Task finished successfully." }, Messages.Select(m => m.Trim()));
            Assert.Equal("Live", doc.SelectSingleNode("//add[@key='Mode']/@value").Value);
            // updateAppend adds ";b" to the old value "a", giving "a;b".
            Assert.Equal("a;b", doc.SelectSingleNode("//add[@key='Paths']/@value").Value);
            // Without an old size attribute, updateAppend drops the leading ';' of ";64" and
            // writes "64".
            Assert.Equal("64", doc.SelectSingleNode("/configuration/cache/@size").Value);
            Assert.Null(doc.SelectSingleNode("//add[@key='Old']"));
            // The second identical appendChild does not add another module, so only one is left.
            Assert.Equal("<module name=\"Auth\" />", doc.SelectSingleNode("/configuration/modules").InnerXml);
            // The Before entry is inserted ahead of Middle, and After follows Mode; Old is gone.
            Assert.Equal("Mode,After,Paths,Before,Middle",
                string.Join(",", doc.SelectNodes("//appSettings/add/@key").Cast<XmlNode>().Select(a => a.Value)));
            // update with an InnerText child replaces the text of level with "debug".
            Assert.Equal("debug", doc.SelectSingleNode("//logging/level").InnerText);
            // appendChild with an InnerXml child adds targets holding the given target element.
            Assert.NotNull(doc.SelectSingleNode("//logging/targets/target[@name='file']"));
            Assert.Equal("", doc.SelectNodes("/configuration/features")[0].InnerXml);
            // append goes into the second of the two features elements, and the first stays empty.
            Assert.Equal("<feature>on</feature>", doc.SelectNodes("/configuration/features")[1].InnerXml);
            // The namespaceURI parameter supplies the namespace for the namespaceURI: prefix in
            // the condition, and the name parameter sets host's name to h2.
            Assert.Equal("h2", doc.SelectSingleNode("//s:site/s:host/@name", ns).Value);
        }

        [Fact]
        public void ConditionNodeThatIsNotFoundIsAddedOrReportedMissing()
        {
            string node = "<Node Condition=\"{0}\" OperateType='{1}'><Parameters>{2}</Parameters>" +
                "<InnerText Name='text' Desc='Text' Value='t' Enabled='N' /></Node>";
            // updateAppend on a missing add element creates it with key New. Its value is "n"
            // because, with no old value, the leading ';' of ";n" is dropped.
            NewPackage(NoDatabaseFile + Config(string.Format(node, "/configuration/appSettings/add[@key='New']", "updateAppend",
                "<Parameter Name='key' Desc='Key' Value='New' Enabled='N' /><Parameter Name='value' Desc='Value' Value=';n' Enabled='N' />")),
                "Config/app.config", "<configuration><appSettings /></configuration>");
            RunProgram(Next(), Answer("OK"));
            Assert.Equal("n", AppConfig().SelectSingleNode("//add[@key='New']/@value").Value);

            // appendParent on a condition whose parent does not exist cannot be applied. The
            // config stage is reported as failed, and the log names the condition and operation.
            NewPackage(NoDatabaseFile + Config(string.Format(node, "/configuration/missing/add", "appendParent", "")),
                "Config/app.config", "<configuration><appSettings /></configuration>");
            // Two boxes are answered; only the first, the continue question, is checked.
            RunProgram(Next(), Answer("OK"), Answer("OK"));
            Assert.Equal("Process config files failed!\r\nAre you sure to continue the next step?", Messages[0]);
            Assert.Contains("/configuration/missing/add appendParent failed. The node does not exist", Log());
        }

        [Fact]
        public void DependencyFileRunsWithItsParametersAsArguments()
        {
            // Parameters become arguments as '-' followed by Value, in order, whether Enabled is
            // 'N' or absent, giving "-CRM -full".
            NewPackage(NoDatabaseFile + "<ConfigSetting /><DependyFilesList><File Name='Tools/setup.sh'><Parameters>" +
                "<Parameter Name='Target' Desc='Target' Value='CRM' Enabled='N' /><Parameter Name='Mode' Desc='Mode' Value='full' />" +
                "</Parameters></File></DependyFilesList>",
                "Tools/setup.sh", "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            // The script is written without the execute bit, so it has to be made executable
            // before the tool can start it.
            Process.Start("chmod", "+x " + Path.Combine(InstallDir, "Tools/setup.sh")).WaitForExit();
            // A second Next is needed here before the success box appears, as in the
            // editable-parameter test.
            RunProgram(Next(), Next(), Answer("OK"));

            Assert.Equal(new[] { "Task finished successfully." }, Messages);
            Assert.Equal("-CRM -full\n", File.ReadAllText(Path.Combine(InstallDir, "Tools/args.txt")));
        }

        [Fact]
        public void DependencyProgramExitingWithAFailureCodeFailsItsStage()
        {
            NewPackage(NoDatabaseFile + "<ConfigSetting /><DependyFilesList><File Name='Tools/fail.sh' /></DependyFilesList>",
                "Tools/fail.sh", "#!/bin/sh\nexit 3\n");
            Process.Start("chmod", "+x " + Path.Combine(InstallDir, "Tools/fail.sh")).WaitForExit();
            RunProgram(Next(), Answer("OK"));

            // A non-zero exit code fails the dependency stage. The box names stage 3, and the log
            // holds the exit code.
            Assert.Contains("3. Process dependy files failed!", Messages[0]);
            Assert.Contains("Tools/fail.sh Executed fail. Exit code: 3", Log());
        }

        [Fact]
        public void MissingSectionsOfManualConfigAreSkipped()
        {
            // Only DBFileList is written; the missing ConfigSetting and DependyFilesList sections
            // must not fail the run.
            NewPackage(NoDatabaseFile);
            RunProgram(Next(), Answer("OK"));

            Assert.Equal(new[] { "\r\nTask finished successfully." }, Messages);
        }

        [Fact]
        public void FailingStageEndsWithThePerStageSummaryInTheLog()
        {
            // An appendChild on Config/app.config, which this package never writes. The config
            // stage fails while the other stages succeed, and the summary lists each stage by
            // number.
            NewPackage(NoDatabaseFile + Config("<Node Condition='/configuration/appSettings' OperateType='appendChild' />") +
                "<DependyFilesList />");
            RunProgram(Next(), Answer("OK"), Answer("OK"));

            string summary = "\r\nTask finished.\r\n1. Skip execute database files successfully.\r\n2. Process config files failed!" +
                "\r\n3. Process dependy files successfully.";
            Assert.Equal("Process config files failed!\r\nAre you sure to continue the next step?", Messages[0]);
            Assert.StartsWith(summary, Messages[1]);
            Assert.Contains("Config/app.config) does not exist.", Log());
            // Line endings are normalised on both sides, so the summary matches whichever ending
            // the log uses.
            Assert.Contains(summary.Replace("\r\n", "\n"), Log().Replace("\r\n", "\n"));
        }
    }
}
