/*
 * Runs the second step of an upgrade from a task tree built out of ManualConfig.xml, working
 * through three passes in order: database scripts (SQL Server through SqlServerDBUtility, Oracle
 * through OracleDBUtility or sqlplus), XPath-targeted edits to XML configuration files, and
 * dependency programs judged by exit code. Each pass tags finished leaves "Y" and stops at the
 * first leaf that declares parameters. It fills panelParam with text boxes and records the pass in
 * m_operateFileType. The next Next click runs that leaf with the typed values through the pass's
 * execute handler and then resumes. Progress goes to m_logExecute, mirrored in txtLog, and through
 * LogHelper.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Configuration;

namespace UpgradeTool
{
    public partial class FormStep2 : Form
    {
        /// <summary>
        /// InitializeComponent only creates the controls; the task tree itself is filled later by
        /// the Load handler through LoadTree.
        /// </summary>
        public FormStep2()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Connection string cache shared by ConnStr, GetSqlServerConnStr, GetOracleConnStr and
        /// btnExecDBFile_Click. Once it is non-blank it is returned for every later call whatever
        /// product is passed, and OSqlExe and ExecDBSql run their scripts through it.
        /// </summary>
        string m_connStr = "";        
        /// <summary>
        /// Connection settings per product, keyed by product name plus a digit. The code reads
        /// suffix 1 as the database type compared with DBType, 4 and 5 as user ID and password, 2
        /// as the SQL Server server, and 3 as the database argument (and as the server for Oracle).
        /// </summary>
        Hashtable m_hsConn = new Hashtable();
        /// <summary>
        /// Running log shown in txtLog. It is created only by btnNext_Click on a run that is not
        /// resuming a pause, so every method that appends to it relies on such a click having
        /// started the task first.
        /// </summary>
        StringBuilder m_logExecute;
        /// <summary>
        /// Full path of the leaf the current pass is working on; it is set before any pause so the
        /// resume handler runs the same file.
        /// </summary>
        string m_curFilePath;
        /// <summary>
        /// Tree leaf being processed; the resume handlers tag it "Y" after running it so the
        /// Continue pass that follows skips it.
        /// </summary>
        TreeNode m_curTreeNode;
        /// <summary>
        /// This field and the four declared after the namespace field hold the paused configuration
        /// leaf's condition, operation, node flag, new node name and duplicate-check fragment,
        /// copied from its OperateData and handed unchanged to ExecConfigFile when
        /// btnExecConfig_Click resumes.
        /// </summary>
        string m_curXmlCondition;
        /// <summary>
        /// Namespace URI that ExecConfigFile binds to the prefix namespaceURI. Only
        /// GetDynamicParamConfig assigns it, from a Parameter named namespaceURI, so it keeps its
        /// last value across later configuration leaves.
        /// </summary>
        string m_curXmlNameSpace = string.Empty;
        OperateType m_curXmlOperateType;
        bool m_curIsXmlNode = true;
        string m_curXmlNewNodeName;
        string m_curConditionInnerXml;
        /// <summary>
        /// Set just before the form closes itself at the end of a run, so FormStep2_FormClosing
        /// lets the close through without asking.
        /// </summary>
        bool m_bolAutoClose;
        /// <summary>
        /// Names the pass paused for parameter input: "DB", "Config", "Dependy", or empty when none
        /// is. btnNext_Click reads it to route the next click to the matching execute handler
        /// instead of starting over.
        /// </summary>
        string m_operateFileType = string.Empty;

        /// <summary>
        /// 当前是否跳过执行数据库脚本
        /// </summary>
        public bool BolIsSkipDB
        {
            get { return m_bolIsSkipDB; }
            set { m_bolIsSkipDB = value; }
        }
        /// <summary>
        /// When true, btnNext_Click leaves out the database pass and the summary reports it as
        /// skipped.
        /// </summary>
        bool m_bolIsSkipDB = false;

        /// <summary>
        /// 当前受影响的数据库连接，key:产品名称+连接字段类型，value:属性值
        /// </summary>
        public System.Collections.Hashtable HsConn
        {
            get { return m_hsConn; }
            set { m_hsConn = value; }
        }

        /// <summary>
        /// 记录第一步的相关数据库信息
        /// </summary>
        public string ConnStr
        {
            get { return m_connStr; }
            set { m_connStr = value; }
        }

        /// <summary>
        /// 当前受影响的数据库连接是否正确
        /// </summary>
        public bool BolIsValidDB
        {
            get { return m_bolIsValidDB; }
            set { m_bolIsValidDB = value; }
        }
        /// <summary>
        /// Must be true for any database script to run. When false, isExecDB in btnNext_Click is
        /// false, so the database pass is treated exactly like a skip and no failure prompt
        /// appears.
        /// </summary>
        bool m_bolIsValidDB = false;

        /// <summary>
        /// 页面加载后事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormStep2_Load(object sender, EventArgs e)
        {
            // Every pass addresses trvTaskList.Nodes[0], [1] and [2], so the tree is built first.
            // The resize gives the tree its full height because no leaf needs input yet.
            LoadTree();
            ChangeTrvHeight(false);
            m_operateFileType = string.Empty;
            m_bolAutoClose = false;
        }

        /// <summary>
        /// 关闭窗体之前事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormStep2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes the user starts ask for confirmation. Choosing Cancel sets e.Cancel and
            // keeps the form open.
            if (m_bolAutoClose == false)
            {
                DialogResult ret = MessageBox.Show("Are you sure to quit?", this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (ret == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 继续下一步点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // A non-empty m_operateFileType means an earlier pass stopped at a leaf with
            // parameters. This click then acts as that pass's hidden Execute And Continue button
            // instead of restarting the task. The database route also requires the database step
            // to be active, which are the same conditions under which DealDBFiles could have
            // paused.
            if (!this.BolIsSkipDB && this.BolIsValidDB && m_operateFileType == "DB")
            {
                btnExecDBFile_Click(null, null);
                return;
            }
            if (m_operateFileType == "Config")
            {
                btnExecConfig_Click(null, null);
                return;
            }
            if (m_operateFileType == "Dependy")
            {
                btnExecDependyFile_Click(null, null);
                return;
            }

            // A full run from the start gets a fresh log; the resume routes above return before
            // this point, so a paused run keeps its earlier log text.
            m_logExecute = new StringBuilder();
            m_logExecute.Append("Task begin.");
            LogHelper.WriteLog("Task begin.");
            RefreshTxtLog();

            // isExecDB records whether the database pass belongs to this run. dbResult starts as
            // BolIsValidDB, so a skipped run still carries a value, which the summary ignores
            // through the !isExecDB test.
            bool isExecDB = !this.BolIsSkipDB && this.BolIsValidDB;
            bool dbResult = BolIsValidDB;
            if (!this.BolIsSkipDB)
            {               
                #region if the result of test database is successfully then executing database file

                // Disables Next and shows the wait cursor while scripts run. Both are restored
                // below when the pass fails or pauses, so the user can retry or resume.
                SetBtnStatus(false);

                if (BolIsValidDB)
                {
                    // Exceptions from the pass, including the wrapped one OSqlExe rethrows, become
                    // a plain failure here so the confirmation below can offer to continue.
                    try
                    {
                        dbResult = DealDBFiles();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(ex);
                        dbResult = false;
                    }
                }
                if (!dbResult)
                {
                    SetBtnStatus(true);
                }
                // DealDBFiles returned false because it paused on a parameterised script. Next was
                // re-enabled just above because dbResult is false, and the run waits here for the
                // user's next click.
                if (m_operateFileType == "DB")
                {
                    return;
                }

                #endregion
            }

            DialogResult confirmResult = DialogResult.OK;
            // The prompt appears only when the database pass actually ran and failed. A skipped or
            // invalid database leaves confirmResult at OK.
            if (isExecDB && !dbResult)
            {
                confirmResult = MessageBox.Show("Execute database files failed!\r\nAre you sure to continue the next step?", "Confirm", MessageBoxButtons.OKCancel);
            }

            bool configResult = false;
            // The configuration pass runs when the database pass was not run, succeeded, or the
            // user agreed to go on. Example: isExecDB true, dbResult false and Cancel chosen give
            // false || false || false, so configuration is not run and configResult stays false,
            // which leads to the second prompt.
            if (!isExecDB || dbResult || confirmResult == DialogResult.OK)
            {
                SetBtnStatus(false);
                configResult = DealConfigFiles();
                if (!configResult)
                {
                    SetBtnStatus(true);
                }
                // DealConfigFiles paused on an editable leaf; Next is already enabled, and
                // m_operateFileType routes the next click to btnExecConfig_Click.
                if (m_operateFileType == "Config")
                {
                    return;
                }
            }

            // configResult is false both when the pass failed and when it never ran; answering OK
            // still lets the dependency pass run.
            if (!configResult)
            {
                confirmResult = MessageBox.Show("Process config files failed!\r\nAre you sure to continue the next step?", "Confirm", MessageBoxButtons.OKCancel);
            }

            bool dependyResult = false;
            if (configResult || confirmResult == DialogResult.OK)
            {
                SetBtnStatus(false);
                dependyResult = DealDependyFiles();
                if (!dependyResult)
                {
                    SetBtnStatus(true);
                }
                // DealDependyFiles paused on a program with parameters; the next click goes to
                // btnExecDependyFile_Click.
                if (m_operateFileType == "Dependy")
                {
                    return;
                }
            }

            // All passes are done or declined: the parameter controls are removed and a summary is
            // built. Full success gives one line. Otherwise each pass is reported on its own line,
            // and a skipped database step is described as skipped successfully.
            SetBtnStatus(true);
            panelParam.Controls.Clear();
            string finishInfo = string.Empty;
            // Success requires the database pass to be skipped or successful and both later passes
            // to succeed. Example: isExecDB false, configResult true and dependyResult true give
            // true && true && true.
            if ((!isExecDB || dbResult) && configResult && dependyResult)
            {
                finishInfo = "\r\nTask finished successfully.";
            }
            else
            {
                finishInfo = "\r\nTask finished.";
                if (!isExecDB)
                {
                    finishInfo += "\r\n1. Skip execute database files successfully.";
                }
                else
                {
                    finishInfo += string.Format("\r\n1. Execute database files {0}", dbResult ? "successfully." : "failed!");
                }
                finishInfo += string.Format("\r\n2. Process config files {0}", configResult ? "successfully." : "failed!");
                finishInfo += string.Format("\r\n3. Process dependy files {0}", dependyResult ? "successfully." : "failed!");
                finishInfo += "\r\nPlease check the error logs for details in the log file(in [Upgrade] subdirectory of the installation directory)!";
            }

            m_logExecute.Append(finishInfo);
            LogHelper.WriteLog(finishInfo);
            ShowInformation(finishInfo);
            ChangeTrvHeight(false);
            RefreshTxtLog();
            // The form closes itself after any finished run, even a partial one. Next is disabled
            // to block a second start, and m_bolAutoClose suppresses the quit prompt.
            btnNext.Enabled = false;
            this.m_bolAutoClose = true;
            this.Close();
            this.Dispose();
        }

        /// <summary>
        /// 执行数据库文件并继续下一个步骤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExecDBFile_Click(object sender, EventArgs e)
        {
            // Resume handler for a paused database script. It uses the first product under the
            // database branch, the same product DealDBFiles walks.
            string productName = trvTaskList.Nodes[0].Nodes[0].Text;            
            string msg;
            // The connection string is built through CommonUtility only when nothing has cached
            // one yet; the message it returns is not used here.
            if (string.IsNullOrWhiteSpace(m_connStr))
            {
                m_connStr = CommonUtility.GetDBConnStr(productName, m_hsConn, out msg);
            }

            // The connection is checked again before the script runs. TestDBConnProduct has
            // already logged, and for a failed open also shown, the error, so this path only
            // refreshes the log box.
            if (!TestDBConnProduct(productName))
            {
                RefreshTxtLog();
                return;
            }

            // hasParam true makes the executors replace {Name} placeholders in the script with the
            // current text of the panel's text boxes.
            if (!ExecDBFile(productName, m_curFilePath, true))
            {
                RefreshTxtLog();
                return;
            }

            // The leaf must be marked done before continuing. Otherwise ContinueDealDBFiles would
            // find the same script pending and pause on it again.
            if (m_curTreeNode != null)
                m_curTreeNode.Tag = "Y";

            // Runs the remaining scripts. False means a failure or another pause; in the pause
            // case m_operateFileType is "DB" again, so the next Next click comes back here.
            if (!ContinueDealDBFiles())
            {
                RefreshTxtLog();
                return;
            }

            m_logExecute.Append("Database Files Executed Successfully.\r\n");
            LogHelper.WriteLog("Database Files Executed Successfully.");
            RefreshTxtLog();

            // After the database branch, the configuration and dependency passes start from their
            // first leaf. Each skips leaves already done and may pause with its own
            // m_operateFileType.
            if (!DealConfigFiles())
            {
                RefreshTxtLog();
                return;
            }
            
            if (!DealDependyFiles())
            {
                RefreshTxtLog();
                return;
            }            

            ChangeTrvHeight(false);
            m_logExecute.Append("Task finished successfully. \r\n");
            LogHelper.WriteLog("Task finished successfully.");
            ShowInformation("Task finished successfully.");
            this.m_bolAutoClose = true;
            this.Close();
            this.Dispose();
        }

        /// <summary>
        /// Resume handler for a paused configuration leaf. It applies the stored edit with the
        /// values now in the panel's text boxes, which ExecConfigFile reads directly from
        /// panelParam.
        /// </summary>
        private void btnExecConfig_Click(object sender, EventArgs e)
        {
            if (!ExecConfigFile(m_curFilePath, m_curXmlCondition,m_curXmlNameSpace, m_curXmlOperateType, m_curIsXmlNode, m_curXmlNewNodeName, m_curConditionInnerXml))
            {
                RefreshTxtLog();
                return;
            }
            RefreshTxtLog();
            // Replacing the OperateData tag with the string "Y" is the done marker for
            // configuration leaves. The Continue pass skips any leaf whose tag is no longer an
            // OperateData.
            if (m_curTreeNode != null)
                m_curTreeNode.Tag = "Y";

            // A false return means a failed edit or a new pause; the log box is not refreshed on
            // this path.
            if (!ContinueDealConfigFiles())
            {
                return;
            }

            LogHelper.WriteLog("Configuration Updated successfully.");
            m_logExecute.Append("Configuration Updated successfully.\r\n");
            // Dependency programs then run as a fresh pass, so a pause there sets
            // m_operateFileType to "Dependy" for the next click.
            if (!DealDependyFiles())
            {
                RefreshTxtLog();
                return;
            }
            ChangeTrvHeight(false);
            m_logExecute.Append("Task finished successfully.\r\n");
            LogHelper.WriteLog("Task finished successfully.");
            ShowInformation("Task finished successfully.");
            RefreshTxtLog();
            this.m_bolAutoClose = true;
            this.Close();
            this.Dispose();
        }

        /// <summary>
        /// Resume handler for a paused dependency program. It runs the program with the panel
        /// values as arguments and then the remaining programs. This is the last pass, so
        /// completing it ends the task and closes the form.
        /// </summary>
        private void btnExecDependyFile_Click(object sender, EventArgs e)
        {                      
            if (!ExeDependyFile(m_curFilePath, true))
            {
                RefreshTxtLog();
                return;
            }

            if (m_curTreeNode != null)
                m_curTreeNode.Tag = "Y";

            // False covers both a failed program and another parameter pause; the form stays open
            // either way.
            if(!ContinueDealDependyFiles())
            {
                return;
            }

            ChangeTrvHeight(false);
            panelParam.Controls.Clear();
            m_logExecute.Append("Dependy Files Executed successfully.\r\n");
            LogHelper.WriteLog("Dependy Files Executed successfully.");
            LogHelper.WriteLog("Task finished successfully.");
            m_logExecute.Append("Task finished successfully.\r\n");
            RefreshTxtLog();
            ShowInformation("Task finished successfully.");
            this.m_bolAutoClose = true;
            this.Close();
            this.Dispose();
        }

        /// <summary>
        /// 关闭点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Close goes through FormStep2_FormClosing, which asks the user to confirm because
            // m_bolAutoClose is false here.
            this.Close();
        }

        /// <summary>
        /// Rebuilds the tree from ManualConfig.xml. Only the first DBFileList, ConfigSetting and
        /// DependyFilesList under the root are read, and only children named Product or File
        /// (ignoring case) with a non-empty Name become nodes. Database and dependency leaves get
        /// the string tag "N" for pending. Configuration leaves are the Node conditions under each
        /// file and carry an OperateData instead.
        /// </summary>
        private void LoadTree()
        {
            trvTaskList.Nodes.Clear();
            string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(xmlFile);

            #region Load DB file to tree

            TreeNode trvDBFile = new TreeNode("Database Files");

            XmlNodeList xmlNodeListDBFile = xmlDoc.DocumentElement.SelectNodes("DBFileList");
            if (xmlNodeListDBFile.Count > 0)
            {
                foreach (XmlNode productNode in xmlNodeListDBFile[0].ChildNodes)
                {
                    if (string.Equals(productNode.Name, "Product", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(productNode.Attributes["Name"].Value))
                    {
                        TreeNode trvNodeProduct = new TreeNode(productNode.Attributes["Name"].Value);

                        foreach (XmlNode fileNode in productNode.ChildNodes)
                        {
                            if (string.Equals(fileNode.Name, "File", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(fileNode.Attributes["Name"].Value))
                            {
                                TreeNode trvNodeFile = new TreeNode(fileNode.Attributes["Name"].Value);
                                trvNodeFile.Tag = "N";
                                trvNodeProduct.Nodes.Add(trvNodeFile);                                
                            }
                        }

                        trvDBFile.Nodes.Add(trvNodeProduct);
                    }
                }
            }
            // Each of the three top nodes is added even when its section is missing, so the
            // database, configuration and dependency passes always find theirs at 0, 1 and 2.
            trvTaskList.Nodes.Add(trvDBFile);

            #endregion           

            #region Load Config File to tree

            TreeNode trvConfig = new TreeNode("Configuration Files");

            XmlNodeList xmlNodeListConfig = xmlDoc.DocumentElement.SelectNodes("ConfigSetting");
            if (xmlNodeListConfig.Count > 0)
            {
                foreach (XmlNode productNode in xmlNodeListConfig[0].ChildNodes)
                {
                    if (string.Equals(productNode.Name, "Product", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(productNode.Attributes["Name"].Value))
                    {
                        TreeNode trvNodeProduct = new TreeNode(productNode.Attributes["Name"].Value);

                        foreach (XmlNode fileNode in productNode.ChildNodes)
                        {
                            if (string.Equals(fileNode.Name, "File", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(fileNode.Attributes["Name"].Value))
                            {
                                TreeNode trvNodeFile = new TreeNode(fileNode.Attributes["Name"].Value);

                                foreach (XmlNode node in fileNode.ChildNodes)
                                {
                                    if (string.Equals(node.Name, "Node", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Node elements with an empty Condition are dropped, so
                                        // every configuration leaf's text is an XPath expression,
                                        // which later becomes m_curXmlCondition.
                                        string condition = node.Attributes["Condition"].Value;
                                        if (!string.IsNullOrEmpty(condition))
                                        {
                                            TreeNode trvNodeCondition = new TreeNode(condition);
                                            string operateTypeStr = null;
                                            if (node.Attributes["OperateType"] != null)
                                            {
                                                operateTypeStr = node.Attributes["OperateType"].Value;
                                            }

                                            // OperateType defaults to append when the attribute is
                                            // absent or blank. A non-blank value is parsed
                                            // ignoring case, so "InsertAfter" selects insertAfter.
                                            // A value that fails to parse leaves the enum's
                                            // default value in operateType.
                                            OperateType operateType = OperateType.append;
                                            if (!string.IsNullOrWhiteSpace(operateTypeStr))
                                                Enum.TryParse(operateTypeStr, true, out operateType);

                                            string conditionInnerXml = null;
                                            if (node.Attributes["ConditionInnerXml"] != null)
                                                conditionInnerXml = node.Attributes["ConditionInnerXml"].Value;

                                            string isXmlNodeStr = null;
                                            if (node.Attributes["IsXmlNode"] != null)
                                            {
                                                isXmlNodeStr = node.Attributes["IsXmlNode"].Value;
                                            }
                                            // IsXmlNode is true when the attribute is absent or
                                            // blank; otherwise it is whatever bool.TryParse
                                            // yields, which is false for "False" and also for any
                                            // text it cannot parse. False makes ExecConfigFile
                                            // insert only the new element's contents.
                                            bool isXmlNode = true;
                                            if (!string.IsNullOrWhiteSpace(isXmlNodeStr))
                                                bool.TryParse(isXmlNodeStr, out isXmlNode);

                                            string newNodeName = null;
                                            if (node.Attributes["NewNodeName"] != null)
                                            {
                                                newNodeName = node.Attributes["NewNodeName"].Value;
                                            }                                           
                                            
                                            // OperateData carries everything ExecConfigFile needs
                                            // for this condition. Its own Tag string "N" is the
                                            // pending flag, separate from the TreeNode tag it is
                                            // stored in.
                                            OperateData operateData = new OperateData();
                                            operateData.Tag = "N";
                                            operateData.Type = operateType;                                                
                                            operateData.IsXmlNode = isXmlNode;
                                            operateData.NewNodeName = newNodeName;
                                            operateData.ConditionInnerXml = conditionInnerXml;
                                            trvNodeCondition.Tag = operateData;
                                            trvNodeFile.Nodes.Add(trvNodeCondition);
                                        }
                                    }
                                }

                                trvNodeProduct.Nodes.Add(trvNodeFile);
                            }
                        }

                        trvConfig.Nodes.Add(trvNodeProduct);
                    }
                }
            }
            trvTaskList.Nodes.Add(trvConfig);

            #endregion          

            #region Load Dependy File to tree

            TreeNode trvDependy = new TreeNode("Dependency Files");

            XmlNodeList xmlNodeListDependy = xmlDoc.DocumentElement.SelectNodes("DependyFilesList");
            if (xmlNodeListDependy.Count > 0)
            {
                foreach (XmlNode fileNode in xmlNodeListDependy[0].ChildNodes)
                {
                    if (string.Equals(fileNode.Name, "File", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(fileNode.Attributes["Name"].Value))
                    {
                        TreeNode trvNodeFile = new TreeNode(fileNode.Attributes["Name"].Value);
                        trvNodeFile.Tag = "N";
                        trvDependy.Nodes.Add(trvNodeFile);
                    }
                }
            }
            trvTaskList.Nodes.Add(trvDependy);

            #endregion

            // Selecting the first top node makes SelectedNode non-null from the start; several
            // executors use SelectedNode.Text in their log lines.
            trvTaskList.ExpandAll();
            trvTaskList.SelectedNode = trvTaskList.Nodes[0];
            trvTaskList.Select();
        }

        /// <summary>
        /// 依次执行数据库脚本文件（直到参数输入）
        /// </summary>
        /// <returns>执行状态</returns>
        private bool DealDBFiles()
        {           
            // Script paths are resolved against the parent of the application's base folder, not
            // against the base folder itself.
            DirectoryInfo cDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo dir = cDir.Parent;
            string dbFile = string.Empty;
            string productName = trvTaskList.Nodes[0].Nodes[0].Text;

            // Only the first product under the database branch is processed; with no product the
            // pass succeeds without doing anything.
            if (trvTaskList.Nodes[0] != null && trvTaskList.Nodes[0].Nodes.Count > 0 && trvTaskList.Nodes[0].Nodes[0] != null)
            {
                string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(xmlFile);

                // Leaves are handled in tree order and done ones (tag "Y", ignoring case) are
                // skipped, so the pass can be called again after a pause or a failure and pick up
                // where it stopped.
                foreach (TreeNode n in trvTaskList.Nodes[0].Nodes[0].Nodes)
                {
                    if (!string.Equals(n.Tag.ToString(), "Y", StringComparison.OrdinalIgnoreCase))
                    {
                        trvTaskList.SelectedNode = n;
                        trvTaskList.Select();
                        // Tree text uses forward slashes, which are turned into backslashes before
                        // joining. Example: "Database/SP/a.sql" becomes "<parent
                        // folder>\Database\SP\a.sql", which also matches the Database\SP\ test in
                        // ExecDBSqlOSQL.
                        dbFile = Path.Combine(dir.FullName, n.Text.Replace('/', '\\'));
                        // Both are recorded before any check, so a pause below leaves the resume
                        // handler pointing at this exact file and leaf.
                        m_curFilePath = dbFile;
                        m_curTreeNode = n;

                        // The connection is verified before every script; a failed check stops the
                        // pass with this script still pending.
                        if (!TestDBConnProduct(productName))
                        {
                            RefreshTxtLog();                            
                            return false;
                        }

                        // Clearing first removes controls left by a previous leaf;
                        // GetDynamicParamDB then fills the panel only when this file declares
                        // parameters.
                        panelParam.Controls.Clear();
                        // A script with parameters is not run here. The pass records "DB", shrinks
                        // the tree to show the parameter group and returns false, so the user can
                        // edit the values and click Next.
                        if (GetDynamicParamDB(n.Text, xmlDoc))
                        {
                            this.m_operateFileType = "DB";                            
                            ChangeTrvHeight(true);
                            return false;
                        }
                        this.m_operateFileType = string.Empty;
                        ChangeTrvHeight(false);

                        if (!ExecDBFile(productName, dbFile, false))
                        {
                            RefreshTxtLog();
                            return false;
                        }

                        // Tagging only after a successful run means a failed script stays pending
                        // and is retried by the next pass.
                        n.Tag = "Y";
                        RefreshTxtLog();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 改变TreeView高度
        /// </summary>
        /// <param name="hasParam"></param>
        private void ChangeTrvHeight(bool hasParam)
        {
            // Height 150 makes the tree, placed at y 27, end at 177, just above the parameter
            // group at y 183. Height 330 makes it reach y 357, the group's bottom edge (183 +
            // 174).
            if (hasParam)
            {
                trvTaskList.Height = 150;
                grpParam.Height = 170;
            }
            else
            {
                trvTaskList.Height = 330;
            }
        }

        /// <summary>
        /// 获取SQLServer数据库连接字符串
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        private string GetSqlServerConnStr(string productName)
        {
            // Returns the cached m_connStr when one is set, so the product name matters only for
            // the first call; the message from CommonUtility is discarded.
            if (string.IsNullOrWhiteSpace(m_connStr))
            {
                string msg = string.Empty;
                m_connStr = CommonUtility.GetSqlServerConnStr(productName, HsConn, out msg);
            }
            return m_connStr;
        }

        /// <summary>
        /// 获取Oracle数据库连接字符串
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        private string GetOracleConnStr(string productName)
        {
            // Uses the same cache as GetSqlServerConnStr, so whichever string was built first is
            // what both return.
            if (string.IsNullOrWhiteSpace(m_connStr))
            {
                string msg = string.Empty;
                m_connStr = CommonUtility.GetOracleConnStr(productName, HsConn, out msg);
            }
            return m_connStr;
        }

        /// <summary>
        /// 测试客人实例的数据库连接
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="database"></param>
        /// <param name="dbServer"></param>
        /// <returns></returns>
        private bool TestDBConnProductCustomer(string user, string password, string database, string dbServer, string productName)
        {
            // Only the database name comes from the arguments; user ID, password and server are
            // read from HsConn under suffixes 4, 5 and 2 for the product. Example: database
            // "CUST1" gives "server=<key 2>; database=CUST1; User ID=<key 4>; Password=<key 5>".
            string connStr = "server={3}; database={2}; User ID={0}; Password={1}";
            string userID = HsConn[productName + "4"].ToString();
            string userPW = HsConn[productName + "5"].ToString();
            string serverName = HsConn[productName + "2"].ToString();
            connStr = string.Format(connStr, userID, userPW, database, serverName);            
            SqlConnection con = new SqlConnection(connStr);
            try
            {
                // Opening and closing at once is the whole test. Failures are logged without a
                // message box, because this runs once per customer database.
                con.Open();
                con.Close();                
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Connect database error, please config correctly." + "\r\nException:" + ex.ToString());
                this.m_logExecute.Append("Connect database error, please config correctly." + "\r\nException:" + ex.ToString()+"\r\n");
                return false;
            }
        }

        /// <summary>
        /// 测试数据库是否能正确连接
        /// </summary>
        private bool TestDBConnProduct(string productName)
        {           
            string sConn = string.Empty;
            try
            {
                // The type stored under suffix 1 picks the client: the DBType.SqlServer value uses
                // SqlConnection with the cached string, any other value uses Oracle with keys 4, 5
                // and 3. A missing key or a non-numeric type throws here and ends in the outer
                // catch, which logs but shows nothing.
                if (System.Convert.ToInt32(HsConn[productName + "1"].ToString()) == (int)DBType.SqlServer)
                {
                    sConn = GetSqlServerConnStr(productName);
                    SqlConnection cn = new SqlConnection(sConn);
                    try
                    {
                        cn.Open();
                        cn.Close();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Unlike the outer catch, a connection that fails to open is also shown to
                        // the user.
                        ShowInformation("Connect database error, please config correctly." + "\r\nDetail message:" + ex.Message);
                        LogHelper.WriteLog("Connect database error, please config correctly." + "\r\nException:" + ex.ToString());
                        this.m_logExecute.Append("Connect database error, please config correctly." + "\r\nException:" + ex.ToString() + "\r\n");
                        return false;
                    }
                }
                else
                {                   
                    sConn = "UID={0};pwd={1};server={2}";
                    sConn = string.Format(sConn, HsConn[productName + "4"].ToString(), HsConn[productName + "5"].ToString(), HsConn[productName + "3"].ToString());
                    OracleConnection cn = new OracleConnection(sConn);
                    try
                    {
                        cn.Open();
                        cn.Close();                        
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ShowInformation("Connect database error, please config correctly." + "\r\nDetail message:" + ex.Message);
                        LogHelper.WriteLog("Connect database error, please config correctly." + "\r\nException:" + ex.ToString());
                        this.m_logExecute.Append("Connect database error, please config correctly." + "\r\nException:" + ex.ToString() + "\r\n");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Connect database error, please config correctly." + "\r\nException:" + ex.ToString());
                this.m_logExecute.Append("Connect database error, please config correctly." + "\r\nException:" + ex.ToString() + "\r\n");
                return false;
            }
        }

        /// <summary>
        /// 继续执行数据库脚本文件（直到手工输入）
        /// </summary>
        /// <returns>执行状态</returns>
        private bool ContinueDealDBFiles()
        {
            // Same walk as DealDBFiles, used after a resumed script. It does not test the
            // connection before each file because the resume handler tested it just before.
            DirectoryInfo cDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo dir = cDir.Parent;
            string dbFile = string.Empty;
            string productName = trvTaskList.Nodes[0].Nodes[0].Text;

            if (trvTaskList.Nodes[0].Nodes[0] != null)
            {
                string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(xmlFile);

                foreach (TreeNode n in trvTaskList.Nodes[0].Nodes[0].Nodes)
                {
                    if (!string.Equals(n.Tag.ToString(), "Y", StringComparison.OrdinalIgnoreCase))
                    {
                        trvTaskList.SelectedNode = n;
                        trvTaskList.Select();
                        dbFile = Path.Combine(dir.FullName, n.Text.Replace('/', '\\'));
                        m_curFilePath = dbFile;
                        m_curTreeNode = n;

                        panelParam.Controls.Clear();
                        if (GetDynamicParamDB(n.Text, xmlDoc))
                        {
                            this.m_operateFileType = "DB";
                            ChangeTrvHeight(true);
                            return false;
                        }
                        this.m_operateFileType = string.Empty;
                        ChangeTrvHeight(false);

                        if (!ExecDBFile(productName, dbFile, false))
                        {
                            RefreshTxtLog();
                            return false;
                        }

                        n.Tag = "Y";
                        RefreshTxtLog();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 动态生成部分参数输入框及执行按钮
        /// </summary>
        /// <param name="fileName">数据脚本文件名</param>
        private bool GetDynamicParamDB(string fileName, System.Xml.XmlDocument xmlDoc)
        {
            // Finds the File whose Name equals the leaf text under the first product of DBFileList
            // and adds a label and a text box for each Parameter child. Any Parameter, even a
            // read-only one, makes the method return true and so pauses the pass.
            bool hasParam = false;
            int top = 0;
            XmlNodeList nodeList = xmlDoc.SelectSingleNode("//DBFileList").ChildNodes[0].ChildNodes;
            if (nodeList != null)
            {
                foreach (XmlNode n in nodeList)
                {
                    if (n.Name == "File")
                    {
                        if (n.Attributes["Name"].Value == fileName)
                        {
                            foreach (XmlNode param in n.ChildNodes)
                            {
                                if (param.Name == "Parameters")
                                {
                                    if (param.ChildNodes.Count > 0)
                                    {
                                        foreach (XmlNode pa in param.ChildNodes)
                                        {
                                            if (pa.Name == "Parameter")
                                            {
                                                // top advances once for the label and once for the
                                                // box, so the rows are 28 pixels apart. Example: the
                                                // first parameter puts its label at 1*28-20 = 8 and
                                                // its box at 2*28-26 = 30; the second uses 64 and
                                                // 86.
                                                top++;
                                                Label lb = new Label();
                                                lb.Name = "Label" + pa.Attributes["Name"].Value;
                                                lb.Left = 2;
                                                lb.Top = top * 28 - 20;
                                                lb.AutoSize = true;
                                                lb.Text = pa.Attributes["Desc"].Value;

                                                top++;
                                                TextBox tp = new TextBox();
                                                // The "TextBox" prefix is 7 characters long, and the
                                                // executors strip it with Substring(7) to get the
                                                // parameter name back. Example: Name "Env" gives
                                                // "TextBoxEnv", and the script placeholder "{Env}"
                                                // is replaced by that box's trimmed text.
                                                tp.Name = "TextBox" + pa.Attributes["Name"].Value;
                                                tp.Left = 2;
                                                tp.Top = top * 28 - 26;
                                                tp.Text = pa.Attributes["Value"].Value;
                                                tp.Width = 480;
                                                tp.Enabled = true;
                                                if (pa.Attributes["Enabled"] != null)
                                                {
                                                    // Enabled="N" (trimmed, any case) keeps the value
                                                    // visible but read-only; the box still counts as a
                                                    // parameter.
                                                    if (string.Equals(pa.Attributes["Enabled"].Value.Trim(), "N", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        tp.ReadOnly = true;
                                                    }                                                   
                                                }                                                                                                
                                                panelParam.Controls.Add(lb);
                                                panelParam.Controls.Add(tp);
                                                hasParam = true;
                                            }
                                        }

                                        // The button is added hidden and wired to
                                        // btnExecDBFile_Click; the visible Next button reaches the
                                        // same handler through m_operateFileType. After one
                                        // parameter it sits at 3*28-20 = 64.
                                        if (hasParam)
                                        {
                                            top++;
                                            Button bt = new Button();
                                            bt.Name = "btnExecDBFile";
                                            bt.Left = 100;
                                            bt.Top = top * 28 - 20;
                                            bt.Width = 300;
                                            bt.Height = 26;
                                            bt.Text = "Execute And Continue";
                                            bt.Visible = false;
                                            bt.Click += new EventHandler(btnExecDBFile_Click);
                                            this.panelParam.Controls.Add(bt);
                                        }
                                    }
                                }
                            }

                            // The search stops at the first File with a matching name, so
                            // duplicate names use the first entry's parameters.
                            break;
                        }
                    }
                }
            }

            return hasParam;
        }

        /// <summary>
        /// 执行数据库文件
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="hasParam">是否有动态参数</param>
        private bool ExecDBFile(string productName, string dbFile, bool hasParam)
        {
            // SQL Server scripts go to ExecDBSqlOSQL in normal mode. Oracle scripts are checked
            // for existence and then sent to an executor chosen by extension.
            if (System.Convert.ToInt32(HsConn[productName + "1"].ToString()) == (int)DBType.SqlServer)
            {               
                return ExecDBSqlOSQL(dbFile, hasParam, HsConn[productName + "4"].ToString(), HsConn[productName + "5"].ToString(), HsConn[productName + "3"].ToString(), HsConn[productName + "2"].ToString(), productName, false);
            }
            else//Oracle
            {
                #region Old Patch
                if (!File.Exists(dbFile))
                {
                    string fileNotExistLog = dbFile + " File not exists.\r\n";
                    m_logExecute.Append(fileNotExistLog);
                    LogHelper.WriteLog(fileNotExistLog);
                    RefreshTxtLog();
                    return false;
                }
                else
                {
                    // An extension containing "sqlx", such as ".sqlx", runs through
                    // OracleDBUtility; any other, such as ".sql", is wrapped in a temp script and
                    // run by sqlplus.
                    if (new FileInfo(dbFile).Extension.ToLower().Contains("sqlx"))
                    {
                        return ExecDBOrclDataAccess(dbFile, hasParam, HsConn[productName + "4"].ToString(), HsConn[productName + "5"].ToString(), HsConn[productName + "3"].ToString());
                    }
                    else
                    {
                        return ExecDBOrclSqlPlus(dbFile, hasParam, HsConn[productName + "4"].ToString(), HsConn[productName + "5"].ToString(), HsConn[productName + "3"].ToString());
                    }
                }
                #endregion
            }
        }

        private bool ExecCustomerDBFile(string productName, string dbFile, bool hasParam)
        {           
            // Takes the same HsConn values as the SQL Server branch of ExecDBFile, but with the
            // customer-only flag, so the script runs once for each reachable database listed in
            // the customer table.
            bool isCustomerDBOnly = true;
            return ExecDBSqlOSQL(dbFile, hasParam, HsConn[productName + "4"].ToString(), HsConn[productName + "5"].ToString(), HsConn[productName + "3"].ToString(), HsConn[productName + "2"].ToString(), productName,isCustomerDBOnly);
        }

        /// <summary>
        /// 执行Oracle数据执脚本文件
        /// </summary>
        /// <param name="dbFile"></param>
        /// <returns>执行结果：true:成功，false:失败</returns>
        private bool ExecDBOrclDataAccess(string dbFile, bool hasParam, string user, string password, string database)
        {
            try
            {
                // The database argument carries HsConn key 3 from ExecDBFile. Any exception, from
                // opening or from a statement, is logged with the file name and reported as false.
                // The panel values are not substituted on this path.
                OracleDBUtility oi = new OracleDBUtility(database, user, password);
                oi.ExecSQLFromFile(dbFile);                
                m_logExecute.Append(dbFile + "  execute Successfully.\r\n");
                LogHelper.WriteLog(dbFile + "  execute Successfully. ");
                RefreshTxtLog();
                return true;
            }
            catch (Exception ex)
            {
                string logText = dbFile + "  execute fail.\r\n" + ex.ToString();
                m_logExecute.Append(logText);
                LogHelper.WriteLog(logText);
                RefreshTxtLog();
                return false;
            }
        }

        /// <summary>
        /// 执行SqlPlus数据体脚本
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="hasParam"></param>
        /// <returns></returns>
        private bool ExecDBOrclSqlPlus(string dbFile, bool hasParam, string user, string password, string database)
        {
            if (!File.Exists(dbFile))
            {
                m_logExecute.Append(dbFile + " File not exists.\r\n");
                LogHelper.WriteLog(dbFile + " File not exists. ");
                RefreshTxtLog();
                return false;
            }

            // Old .log and .tmp files are deleted first. The log is read afterwards to judge
            // success, and the temp file is opened in append mode, so leftovers would otherwise
            // mix into both.
            string dbLogFile = dbFile + ".log";
            if (File.Exists(dbLogFile))
            {
                File.Delete(dbLogFile);
            }
            StreamReader sr = new StreamReader(dbFile, Encoding.Default);
            string cmdText = string.Empty;
            string tempFile = dbFile + ".tmp";
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            StreamWriter sw = new StreamWriter(tempFile, true, Encoding.Default);
            // The wrapper turns off sqlplus substitution so an & in the data stays literal, and it
            // spools all output to the .log file that SqlPlusExec reads.
            sw.WriteLine("SET DEFINE OFF;");
            sw.WriteLine("SPOOL \"{0}\"", dbLogFile);
            sw.WriteLine();
            while ((cmdText = sr.ReadLine()) != null)
            {
                if (hasParam)
                {
                    foreach (Control ctl in panelParam.Controls)
                    {
                        if (ctl is TextBox)
                        {
                            // Each line gets every panel text box's {Name} placeholder replaced by
                            // that box's trimmed text; the TextBox check skips the labels and the
                            // hidden button.
                            cmdText = cmdText.Replace("{" + ctl.Name.Substring(7) + "}", ctl.Text.Trim());
                        }
                    }
                }
                sw.WriteLine(cmdText);
            }
            sw.WriteLine(string.Empty);
            sw.WriteLine("spool off");
            // spool off closes the log and Exit ends the session, so sqlplus terminates instead of
            // waiting at its prompt and WaitForExit can return.
            sw.WriteLine("Exit");
            sr.Close();
            sw.Close();

            if (SqlPlusExec(tempFile, user, password, database, dbLogFile))
            {                
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 执行SqlPlus                
        /// </summary>
        /// <param name="dbFile"></param>
        /// <returns></returns>
        private bool SqlPlusExec(string dbFile, string user, string password, string database, string logFile)
        {
            // The arguments are "user/password@database" @"script", which logs on and runs the
            // script file. Here the script is the .tmp wrapper built by ExecDBOrclSqlPlus.
            string sqlPlusCmd = " \"{0}/{1}@{2}\" @\"{3}\"";
            string logInfo = string.Empty;
            FileInfo fileInfo = new FileInfo(dbFile);                               

            sqlPlusCmd = string.Format(sqlPlusCmd, user, password, database, dbFile);
            Process pr= new Process();
            pr.StartInfo.FileName = "sqlplus.exe ";
            pr.StartInfo.Arguments = sqlPlusCmd;
            pr.StartInfo.UseShellExecute = false;
            pr.StartInfo.RedirectStandardOutput = true;
            pr.StartInfo.CreateNoWindow = true;
            pr.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                pr.Start();
                // Standard output is read to the end before WaitForExit, so the process cannot
                // block on a full output pipe while this method waits.
                StreamReader sr = pr.StandardOutput;               
                logInfo = sr.ReadToEnd().Trim();
                if (!string.IsNullOrWhiteSpace(logInfo))
                {
                    logInfo = Regex.Replace(logInfo, @"[\d]{1,}>", "$1").Trim();
                }
                pr.WaitForExit();
                pr.Close();
                pr.Dispose();                
                // When the spool log exists, its text replaces the console output as the text
                // checked for errors.
                if (File.Exists(logFile))
                {
                    StreamReader srLog = new StreamReader(logFile,Encoding.Default);
                    logInfo = srLog.ReadToEnd();
                    srLog.Close();
                }
                                
                // Success is judged by text, not by exit code: the run fails when the upper-cased
                // log contains "ERROR", "ORA-" or either of the two localized error words.
                // Example: a log holding "ORA-00942" fails, while one with only "Table created."
                // passes.
                if (logInfo.ToUpper().IndexOf("ERROR") < 0 && logInfo.ToUpper().IndexOf("ORA-") < 0 && logInfo.ToUpper().IndexOf("错误") < 0 && logInfo.ToUpper().IndexOf("錯誤") < 0)
                {
                    // The last four characters strip ".tmp" from the temp file's name. Example:
                    // "a.sql.tmp" is reported as "a.sql".
                    logInfo = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4) + " execute successfully.";
                }
                else
                {
                    logInfo = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4) + " execute failed!\r\nnPlease check the error logs for details in the log file(" + logFile + ")";
                    this.m_logExecute.Append(logInfo + "\r\n");
                    LogHelper.WriteLog(logInfo);
                    return false;
                }                
                m_logExecute.Append(logInfo + "\r\n");
                LogHelper.WriteLog(logInfo);
                return true;
            }
            catch (Exception ex)
            {
                logInfo += ex.ToString();
                m_logExecute.Append(logInfo);
                LogHelper.WriteLog(logInfo + "\r\n");
                return false;
            }
        }

        /// <summary>
        /// 执行Oracle数据体脚本文件
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="hasParam"></param>
        /// <returns></returns>
        private bool ExecDBOrcl(string dbFile, string connString, bool hasParam)
        {
            if (!File.Exists(dbFile))
            {
                m_logExecute.Append(dbFile + " File not exists. ");
                LogHelper.WriteLog(dbFile + " File not exists. \r\n");                
                RefreshTxtLog();
                return false;
            }

            FileInfo fileInfo = new FileInfo(dbFile);
            string ext = fileInfo.Extension.ToLower().Trim();
            StreamReader sr = new StreamReader(dbFile, Encoding.Default);
            string commandText = string.Empty;
            string inputLine = string.Empty;
            while ((inputLine = sr.ReadLine()) != null)
            {
                commandText += "\n" + inputLine;
            }
            sr.Close();

            OracleConnection cn = new OracleConnection(connString);
            cn.Open();
            OracleCommand cmd = new OracleCommand(string.Empty, cn);
            cmd.CommandType = System.Data.CommandType.Text;

            commandText = Regex.Replace(commandText, "\\bCOMMIT\\b", "/\n", RegexOptions.IgnoreCase);
            string[] temp = Regex.Split(commandText, "[^*]/\\n", RegexOptions.IgnoreCase);
            string cmdPart = string.Empty;
            foreach (string part in temp)
            {
                if (!string.IsNullOrWhiteSpace(part) && commandText.Trim().Length > 3)
                {
                    cmdPart = part;
                    if (hasParam)
                    {
                        foreach (Control ctl in panelParam.Controls)
                        {
                            if (ctl is TextBox)
                            {
                                cmdPart = cmdPart.Replace("{" + ctl.Name.Substring(7) + "}", ctl.Text.Trim());                                
                            }
                        }
                    }

                    try
                    {                        
                        if (!string.IsNullOrWhiteSpace(cmdPart))
                        {
                            cmdPart = cmdPart.Trim();
                            // Parts that neither start with "create" nor end with "end" are
                            // treated as plain SQL: comments are removed and newlines turned into
                            // spaces before running. CREATE statements and PL/SQL blocks run as
                            // written, so their bodies stay intact.
                            if (!cmdPart.ToLower().StartsWith("create") && !cmdPart.ToLower().TrimEnd(';').EndsWith("end"))
                            {
                                commandText = Regex.Replace(commandText, ";(\\s)+", "\n", RegexOptions.IgnoreCase);
                                cmdPart = Regex.Replace(cmdPart, "--[\\s\\S]*?\\n|/\\*[\\s\\S]*?\\*/", string.Empty);
                                cmdPart = cmdPart.Replace("\n", " ");
                                cmd.CommandText = cmdPart;
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                cmd.CommandText = cmdPart;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The first failing part stops the script; the log file also records that
                        // part's text.
                        m_logExecute.Append(trvTaskList.SelectedNode.Text + " Executed fail. Message:" + ex.ToString()+"\r\n");
                        LogHelper.WriteLog(trvTaskList.SelectedNode.Text + " Executed fail. Message:" + ex.ToString() + "\r\n SQLPart:" + cmdPart + "\r\n");
                        return false;
                    }
                }
            }

            m_logExecute.Append(trvTaskList.SelectedNode.Text + " Executed successfully. \r\n");
            LogHelper.WriteLog(trvTaskList.SelectedNode.Text + " Executed successfully. \r\n");
            cn.Close();
            return true;
        }

        private DataSet GetAllCustomers(string user, string password, string database, string dbServer)
        {
            // Reads every row of the customer table into a new DataSet. The finally block disposes
            // the adapter and command and closes the connection whether Fill succeeds or throws,
            // and any exception passes on unchanged.
            DataSet dataSet = new DataSet("FlowerQuery");
            string cmdText = "User id={0};Password={1};Database={2};Server={3};Connect Timeout=30;Max Pool size=200;Min pool Size=5";
            SqlConnection cn = new SqlConnection(string.Format(cmdText, user, password, database, dbServer));
            cmdText = "select * from customer";
            SqlDataAdapter SDA = new SqlDataAdapter();
            SqlCommand cmd = new SqlCommand(cmdText, cn);
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 60;
            try
            {
                SDA.SelectCommand = cmd;
                SDA.Fill(dataSet);
            }
            catch
            {
                throw;
            }
            finally
            {
                SDA.Dispose();
                cmd.Dispose();
                cn.Close();
                cn.Dispose();
            }
            return dataSet;
        }

        private Hashtable GetAllCustomerConnections(string user, string password, string database, string dbServer, string productName)
        {
            // Builds a CUSTOMER_ID to DB_NAME table of the customers whose database is named and
            // passes TestDBConnProductCustomer. For a repeated CUSTOMER_ID the first row that
            // passes is kept. A customer whose test fails is left out, and its failure is logged.
            DataSet ds = GetAllCustomers(user, password, database, dbServer);
            Hashtable htConns = new Hashtable();
            htConns.Clear();         
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                if (!htConns.ContainsKey(row["CUSTOMER_ID"].ToString()))
                {
                    // The database parameter is reused to hold the row's DB_NAME, which is the
                    // only value that changes between tests.
                    database = row["DB_NAME"].ToString();
                    if (!string.IsNullOrEmpty(database))
                    {
                        if (TestDBConnProductCustomer(user, password, database, dbServer, productName))
                        {
                            htConns.Add(row["CUSTOMER_ID"].ToString(), database);
                        }
                    }
                }
            }
            return htConns;
        }

        private bool CustomerSQLFile(string dbFile, string customerID)
        {
            if (!File.Exists(dbFile))
            {
                m_logExecute.Append(dbFile + " File not exists.\r\n");
                LogHelper.WriteLog(dbFile + " File not exists. ");
                RefreshTxtLog();
                return false;
            }

            StreamReader sr = new StreamReader(dbFile, Encoding.Default);
            string cmdText = string.Empty;

            string tempFile = dbFile + ".tmp";
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            StreamWriter sw = new StreamWriter(tempFile, true, Encoding.Unicode);

            while ((cmdText = sr.ReadLine()) != null)
            {
                cmdText = cmdText.Replace("@@CompanyID", "'" + customerID.Replace("'", "''") + "'");
                sw.WriteLine(cmdText);
            }
            sr.Close();
            sw.Close();
            return true;
        }

        private bool ExecDBSqlOSQL(string dbFile, bool hasParam, string user, string password,
            string database, string dbServer, string productName, bool isCustomerDBOnly)
        {
            string strResult = string.Empty;
            if (!File.Exists(dbFile))
            {
                strResult = dbFile + " File not exists.\r\n";
                this.m_logExecute.Append(strResult);
                LogHelper.WriteLog(strResult);
                RefreshTxtLog();
                return false;
            }

            // Scripts under a Database\SP\ folder whose procedure already exists are rewritten
            // line by line through AlterSp, so the script can run against the existing procedure.
            bool isSPInDB = false;
            if (dbFile.IndexOf("Database\\SP\\") != -1)
            {
                isSPInDB = IsExistedInDB(dbFile, productName);
            }

            StreamReader sr = new StreamReader(dbFile, Encoding.Default);
            string cmdText = string.Empty;

            // The rewritten script goes to dbFile.tmp in Unicode; any old temp file is removed
            // first because the writer opens in append mode.
            string tempFile = dbFile + ".tmp";
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            StreamWriter sw = new StreamWriter(tempFile, true, Encoding.Unicode);
            while ((cmdText = sr.ReadLine()) != null)
            {
                if (hasParam)
                {
                    foreach (Control ctl in panelParam.Controls)
                    {                        
                        if (ctl is TextBox)
                        {
                            // Placeholders are replaced before AlterSp runs, so the substituted
                            // values are part of the text AlterSp inspects.
                            cmdText = cmdText.Replace("{" + ctl.Name.Substring(7) + "}", ctl.Text.Trim());
                        }
                    }
                }
                if (isSPInDB == true)
                {
                    cmdText = AlterSp(cmdText);
                }
                                
                sw.WriteLine(cmdText);
            }
            sr.Close();
            sw.Close();

            // Normal mode runs the temp file once through OSqlExe, which connects with ConnStr
            // rather than the user, password or server passed in.
            if (!isCustomerDBOnly)
            {
                if (OSqlExe(tempFile))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Customer mode runs the script once for each reachable customer database.
                // CustomerSQLFile rebuilds the .tmp from the original dbFile with the customer
                // value filled in. A failing customer is logged and the loop moves on, and the
                // method returns true after the loop.
                Hashtable htCustomers = GetAllCustomerConnections(user, password, database, dbServer, productName);

                foreach (DictionaryEntry de in htCustomers)
                {
                    database = de.Value.ToString();
                    string customerID = htCustomers[de.Key].ToString();
                    try
                    {
                        if (CustomerSQLFile(dbFile, customerID))
                        {
                            OSqlExe(tempFile);

                            m_logExecute.Append("Customer: " + customerID + " Updated");
                            LogHelper.WriteLog(this.m_logExecute.ToString() + "\r\n");
                            RefreshTxtLog();
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = "Customer: " + customerID + " Failed.\r\n" + ex.ToString() + "\r\n";
                        m_logExecute.Append(strResult);
                        LogHelper.WriteLog(strResult);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 判断存储过程是否已经存在，存在返回true,不存在返回false,对表无效
        /// </summary>
        /// <param name="sqlFilePath">sql文件路径</param>
        /// <param name="productName">产品名称</param>
        /// <returns></returns>
        private bool IsExistedInDB(string sqlFilePath, string productName)
        {
            // The procedure name is the second dot-separated part of a .sql or .prc file name,
            // with surrounding brackets removed. Example: "dbo.[usp_Load].sql" splits into dbo,
            // [usp_Load] and sql, giving usp_Load, which is looked up in sysobjects with xtype
            // 'p'. Other extensions and missing files give false.
            bool existed = false;
            FileInfo fileInfo = new FileInfo(sqlFilePath);
            if (fileInfo.Exists)
            {
                string[] oFileNameList = fileInfo.Name.Split('.');
                string fileExt = oFileNameList.Last();//如sql，prc一定是最后一段
                if (string.Compare(fileExt, "sql", true) == 0 || string.Compare(fileExt, "prc", true) == 0)
                {
                    string procName = oFileNameList.ElementAt(1);//存储过程名称一定是第二段                    
                    if (!string.IsNullOrEmpty(procName))
                    {
                        procName = procName.TrimStart('[').TrimEnd(']');

                        string strConn = GetSqlServerConnStr(productName);
                        string sqlText = string.Format("select * from sysobjects where name='{0}' and xtype='p'", procName.Replace("'", "''"));
                        DataSet ds = new SqlServerDBUtility(strConn).ExecuteQuery(sqlText);
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            existed = true;
                        }
                    }
                }
            }
            return existed;
        }

        /// <summary>
        /// 将sp创建sql文件更改为alter sp命令
        /// </summary>
        /// <param name="spText"></param>
        /// <returns></returns>
        private string AlterSp(string spText)
        {
            // Works on one script line at a time. A line with drop proc or drop procedure becomes
            // "select 1", so the existing procedure is kept. A line with create proc or create
            // procedure is turned into alter proc. Example: "CREATE PROCEDURE dbo.usp_Load"
            // becomes "alter proc dbo.usp_Load"; other lines pass through unchanged.
            string res = spText;
            string createPattern = @"create\s+(proc|procedure)\b";
            string dropPattern = @"drop\s+(proc|procedure)\b";

            Regex reg = new Regex(dropPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (reg.IsMatch(spText))//存在drop则终止本语句
            {
                res = "select 1";
            }
            else
            {
                reg = new Regex(createPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (reg.IsMatch(spText))//匹配create ... sp,更改为alter ... sp命令
                {
                    res = reg.Replace(spText, "alter proc");
                }
            }
            return res;
        }

        /// <summary>
        /// 在Sql Server数据库中执行Sql脚本
        /// </summary>
        /// <param name="dbFile">sql脚本文件</param>
        /// <returns></returns>
        protected bool OSqlExe(string dbFile)
        {
            // Runs a script file through SqlServerDBUtility using ConnStr. An exception is logged
            // and rethrown wrapped in a general message, which btnNext_Click turns into a failed
            // database pass. The finally block also logs a file-specific error whenever the result
            // is false.
            bool result = false;
            if (!File.Exists(dbFile))
            {
                m_logExecute.Append(dbFile + " File not exists. ");
                LogHelper.WriteLog(dbFile + " File not exists.\r\n");
                RefreshTxtLog();
                return false;
            }

            try
            {
                result = new SqlServerDBUtility(ConnStr).ExecuteSqlFile(dbFile);
            }
            catch (Exception ex)
            {
                m_logExecute.Append(trvTaskList.SelectedNode.Text + " Executed fail." + ex.ToString() + "\r\n");                
                LogHelper.WriteLog(trvTaskList.SelectedNode.Text + " Executed fail." + ex.ToString());

                if (result == false)
                {
                    throw new Exception("Execute database SQL statement or SQL files failed!\r\nPlease check the error logs for details in the log file(in [Upgrade] subdirectory of the installation directory)!", ex);
                }
            }
            finally
            {
                if (result == false)
                {
                    Exception ex = new Exception(string.Format("Install DB execute file error:{0}.", dbFile));
                    LogHelper.WriteLog(ex);
                }
            }
            m_logExecute.Append(trvTaskList.SelectedNode.Text + " Executed successfully.\r\n");
            LogHelper.WriteLog(trvTaskList.SelectedNode.Text + " Executed successfully. ");
            return result;
        }

        /// <summary>
        /// 判断日志文件中是否有SQLServer执行时抛出的错误信息
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        private bool IsExecutedError(string log)
        {
            // Checks a SQL Server output log for the message marker, in English or in either
            // localized form. Example: "done\r\nMsg 208, Level 16" has MSG at a position above 0,
            // so it counts as an error.
            return ((log.ToUpper().IndexOf("MSG") > 0) || (log.ToUpper().IndexOf("消息") > 0) || (log.ToUpper().IndexOf("訊息") > 0));
        }

        /// <summary>
        /// 获取执行SQLServer的日志中的错误信息
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        private string GetErrorMsg(string log)
        {
            // Returns the log from the first marker to its end, trying the English marker first.
            // When no marker is present the last IndexOf gives -1 and Substring throws, so
            // IsExecutedError should confirm a marker first.
            string msg = string.Empty;
            if (log.ToUpper().Contains("MSG"))
            {
                msg = log.Substring(log.ToUpper().IndexOf("MSG"));
            }
            else if (log.ToUpper().Contains("消息"))
            {
                msg = log.Substring(log.ToUpper().IndexOf("消息"));
            }
            else
            {
                msg = log.Substring(log.ToUpper().IndexOf("訊息"));
            }
            return msg;
        }

        /// <summary>
        /// 检查与特定产品有关的对象是否被调整过，若更改过则返回“0”，否则返回“1”
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="objectName"></param>
        /// <param name="productVersion"></param>
        /// <returns> 
        /// 0 -> Object(SP, Table, Function/Trigger, View) has been modified. 
        /// 1 -> Object(SP, Table, Function/Trigger, View) has not been modified.
        /// 2 -> exceptional occurs.
        /// 3 -> parameter error.</returns>
        private int CheckObjectModifyDate(string productName, string objectName, string productVersion)
        {
            // One batch returns the object's modify_date and the server's current time, and the
            // gap between them gives the result. Example: modified 30 seconds earlier gives 0, and
            // 90 seconds earlier gives 1. An object with no row gives 2, and a blank product or
            // object name gives 3.
            if (!string.IsNullOrEmpty(productName) && !string.IsNullOrEmpty(objectName))
            {
                string strConn = GetSqlServerConnStr(productName);
                string sqlText = string.Format("SELECT MODIFY_DATE FROM SYS.OBJECTS WHERE NAME='{0}';SELECT GETDATE();", objectName.Replace("'", "''"));
                DataSet ds = new SqlServerDBUtility(strConn).ExecuteQuery(sqlText);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string objModDate = ds.Tables[0].Rows[0][0].ToString();
                    string objCurDate = ds.Tables[1].Rows[0][0].ToString();
                    DateTime objModDateCon = new DateTime();
                    DateTime objCurDateCon = new DateTime();
                    if (DateTime.TryParse(objModDate, out objModDateCon) && DateTime.TryParse(objCurDate, out objCurDateCon) && (objCurDateCon - objModDateCon).TotalSeconds < 60)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    return 2;//exceptional occurs
                }
            }
            else
                return 3;//parameter error
        }

        /// <summary>
        /// 检查当前配置是否存在报错情况
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        private bool CheckAlterTable(string productName, XmlNode xmlNode)
        {
            // Expects table elements with a name attribute, holding columns elements whose
            // children are named add or delete and contain a column name. The second query of each
            // batch checks that the table has any columns. add needs the column to be present and
            // delete needs it absent. The first failure stops all three loops.
            bool result = true;
            string strConn = GetSqlServerConnStr(productName);
            foreach (XmlNode csn in xmlNode.ChildNodes)
            {
                if (csn.Name == "table")
                {
                    string tableName = csn.Attributes["name"].Value;
                    foreach (XmlNode tnm in csn.ChildNodes)
                    {
                        if (tnm.Name == "columns")
                        {
                            foreach (XmlNode cn in tnm.ChildNodes)
                            {
                                string colName = cn.InnerText;
                                string sqlText = string.Format("SELECT NAME FROM SYSCOLUMNS WHERE  ID = OBJECT_ID('{0}') AND NAME = '{1}';" +
                                    "SELECT NAME FROM SYSCOLUMNS WHERE  ID = OBJECT_ID('{0}');", tableName.Replace("'", "''"), colName.Replace("'", "''"));
                                DataSet ds = new SqlServerDBUtility(strConn).ExecuteQuery(sqlText);
                                if(ds.Tables[1].Rows.Count < 1)
                                {
                                    LogHelper.WriteLog("Alter Table Check Error, sql is: " + sqlText);
                                    result = false;
                                }
                                if (cn.Name == "add" && ds.Tables[0].Rows.Count < 1)
                                {
                                    result = false;
                                }
                                if (cn.Name == "delete" && ds.Tables[0].Rows.Count > 0)
                                {
                                    result = false;
                                }
                                if (!result)
                                {
                                    break;
                                }
                            }
                        }
                        if (!result)
                        {
                            break;
                        }
                    }
                }
                if (!result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 执行数据脚本文件
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="connString"></param>
        /// <param name="hasParam"></param>
        /// <returns></returns>
        private bool ExecDBSql(string dbFile, string connString, bool hasParam)
        {
            // Runs the file through SqlServerDBUtility with ConnStr, like OSqlExe, but an
            // exception is only logged and returns false instead of being rethrown; connString and
            // hasParam are not read.
            bool result = false;
            if (!File.Exists(dbFile))
            {
                m_logExecute.Append(dbFile + " File not exists. ");
                LogHelper.WriteLog(dbFile + " File not exists.\r\n");                
                RefreshTxtLog();
                return false;
            }

            try
            {
                result = new SqlServerDBUtility(ConnStr).ExecuteSqlFile(dbFile);
            }
            catch (Exception ex)
            {
                m_logExecute.Append(trvTaskList.SelectedNode.Text + " Executed fail." + ex.ToString() + "\r\n");                
                LogHelper.WriteLog(trvTaskList.SelectedNode.Text + " Executed fail." + ex.ToString());
                return false;
            }
            finally
            {
                if (result == false)
                {
                    Exception ex = new Exception(string.Format("Install DB execute file error:{0}.", dbFile));
                    LogHelper.WriteLog(ex);
                }
            }
            m_logExecute.Append(trvTaskList.SelectedNode.Text + " Executed successfully.\r\n");
            LogHelper.WriteLog(trvTaskList.SelectedNode.Text + " Executed successfully. ");
            return true;
        }

        /// <summary>
        /// 依次处理配置文件（直到手工输入）
        /// </summary>
        /// <returns></returns>
        private bool DealConfigFiles()
        {
            // Walks the files of the first configuration product and, within each file, its
            // pending conditions in order. A leaf whose tag is no longer an OperateData was
            // completed earlier and is skipped.
            DirectoryInfo cDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo dir = cDir.Parent;
            string configFile = string.Empty;
            if (trvTaskList.Nodes[1] != null && trvTaskList.Nodes[1].Nodes.Count > 0 && trvTaskList.Nodes[1].Nodes[0] != null)
            {
                string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(xmlFile);

                foreach (TreeNode n in trvTaskList.Nodes[1].Nodes[0].Nodes)
                {
                    // Configuration paths are joined as written, without the slash conversion used
                    // for database scripts.
                    configFile = Path.Combine(dir.FullName, n.Text);
                    m_curFilePath = configFile;

                    panelParam.Controls.Clear();
                    foreach (TreeNode x in n.Nodes)
                    {
                        if (!(x.Tag is OperateData))
                            continue;
                        OperateData operateData = (OperateData)x.Tag;
                        if (!string.Equals(operateData.Tag, "Y", StringComparison.OrdinalIgnoreCase))
                        {
                            // The leaf's settings are copied into fields first, so if it pauses,
                            // btnExecConfig_Click can call ExecConfigFile with the same values.
                            m_curXmlCondition = x.Text;
                            m_curXmlOperateType = operateData.Type;
                            m_curIsXmlNode = operateData.IsXmlNode;
                            m_curXmlNewNodeName = operateData.NewNodeName;
                            m_curConditionInnerXml = operateData.ConditionInnerXml;
                            panelParam.Controls.Clear();
                            trvTaskList.SelectedNode = x;
                            trvTaskList.Select();
                            m_curTreeNode = x;
                            // Pauses only when some field is editable (see GetDynamicParamConfig).
                            // Otherwise the edit is applied at once with the values taken from
                            // ManualConfig.xml, which ExecConfigFile reads back from the text
                            // boxes just added to the panel.
                            if (GetDynamicParamConfig(n.Text, m_curXmlCondition, xmlDoc, m_curXmlNewNodeName))
                            {
                                this.m_operateFileType = "Config";
                                ChangeTrvHeight(true);
                                return false;
                            }

                            this.m_operateFileType = string.Empty;
                            ChangeTrvHeight(false);

                            if (!ExecConfigFile(m_curFilePath, m_curXmlCondition, m_curXmlNameSpace, m_curXmlOperateType, m_curIsXmlNode, m_curXmlNewNodeName, m_curConditionInnerXml))
                            {
                                // A failed edit stops the pass with this leaf still pending.
                                return false;
                            }

                            x.Tag = "Y";
                            RefreshTxtLog();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 动态生成部分参数输入框及执行按钮
        /// </summary>
        /// <param name="fileName">数据脚本文件名</param>
        private bool GetDynamicParamConfig(string fileName, string condition, System.Xml.XmlDocument xmlDoc, string nodeName = null)
        {
            bool hasParam = false;
            XmlAttribute xmlAttribute = null;
            string xmlNewNodeName = null;
            int top = 0;
            // Finds the File matching the leaf's file name under the first ConfigSetting product,
            // then the Node with the same Condition and the same NewNodeName (null when none was
            // requested). Parameter, InnerText and InnerXml children each add a label and a text
            // box, and the box's Tag tells ExecConfigFile how to apply it. Returns true only when
            // a box has an Enabled attribute other than "N".
            XmlNodeList nodeList = xmlDoc.SelectSingleNode("//ConfigSetting").ChildNodes[0].ChildNodes;
            if (nodeList != null)
            {
                foreach (XmlNode n in nodeList)
                {
                    if (n.Name == "File")
                    {
                        if (n.Attributes["Name"].Value == fileName)
                        {
                            foreach (XmlNode node in n.ChildNodes)
                            {
                                hasParam = false;
                                if (!string.IsNullOrWhiteSpace(nodeName))
                                {
                                    xmlAttribute = node.Attributes["NewNodeName"];
                                    if (xmlAttribute != null)
                                    {
                                        xmlNewNodeName = xmlAttribute.Value;
                                    }
                                }
                                
                                if (node.Name == "Node" && node.Attributes["Condition"].Value == condition && xmlNewNodeName == (string.IsNullOrWhiteSpace(nodeName) ? null : nodeName))
                                {
                                    foreach (XmlNode param in node.ChildNodes)
                                    {
                                        if (string.Equals(param.Name, "Parameters", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (param.ChildNodes.Count > 0)
                                            {
                                                foreach (XmlNode pa in param.ChildNodes)
                                                {
                                                    if (pa.Name == "Parameter")
                                                    {
                                                        // The namespaceURI parameter is not shown as a
                                                        // field. Its value becomes m_curXmlNameSpace, which
                                                        // ExecConfigFile binds to the prefix namespaceURI
                                                        // for XPath.
                                                        if (pa.Attributes["Name"].Value == "namespaceURI")
                                                        {
                                                            m_curXmlNameSpace = pa.Attributes["Value"].Value;
                                                            continue;
                                                        }

                                                        top++;
                                                        Label lb = new Label();
                                                        lb.Name = "Label" + pa.Attributes["Name"].Value;
                                                        lb.Left = 2;
                                                        lb.Top = top * 28 - 20;
                                                        lb.AutoSize = true;
                                                        lb.Text = pa.Attributes["Desc"].Value;

                                                        top++;
                                                        TextBox tp = new TextBox();
                                                        tp.Name = "TextBox" + pa.Attributes["Name"].Value;
                                                        tp.Left = 2;
                                                        tp.Top = top * 28 - 26;
                                                        tp.Text = pa.Attributes["Value"].Value;
                                                        tp.Width = 480;
                                                        // Attribute boxes set an attribute named after the
                                                        // box (Substring(7) of its name) on the new or
                                                        // updated element.
                                                        tp.Tag = "Attribute";
                                                        tp.Enabled = true;
                                                        
                                                        if (pa.Attributes["Enabled"] != null)
                                                        {
                                                            if (string.Equals(pa.Attributes["Enabled"].Value.Trim(), "N", StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                tp.ReadOnly = true;
                                                            }
                                                            else
                                                            {
                                                                hasParam = true;
                                                            }
                                                        }                                                        
                                                        panelParam.Controls.Add(lb);
                                                        panelParam.Controls.Add(tp);                                                        
                                                    }
                                                }
                                            }
                                        }
                                        else if (string.Equals(param.Name, "InnerText", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (param.Attributes["Name"] != null && param.Attributes["Desc"] != null)
                                            {
                                                top++;
                                                Label lb = new Label();
                                                lb.Name = "Label" + param.Attributes["Name"].Value;
                                                lb.Left = 2;
                                                lb.Top = top * 28 - 20;
                                                lb.AutoSize = true;
                                                lb.Text = param.Attributes["Desc"].Value;

                                                top++;
                                                TextBox tp = new TextBox();
                                                tp.Name = "TextBox" + param.Attributes["Name"].Value;
                                                tp.Left = 2;
                                                tp.Top = top * 28 - 26;
                                                // The InnerText box starts empty and takes the
                                                // element's Value attribute when it has one.
                                                tp.Text = string.Empty;
                                                if (param.Attributes["Value"] != null)
                                                {
                                                    tp.Text = param.Attributes["Value"].Value;
                                                }                                                
                                                tp.Width = 480;
                                                tp.Tag = "InnerText";
                                                tp.Enabled = true;
                                                if (param.Attributes["Enabled"] != null)
                                                {
                                                    if (string.Equals(param.Attributes["Enabled"].Value.Trim(), "N", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        tp.ReadOnly = true;
                                                    }
                                                    else
                                                    {
                                                        hasParam = true;
                                                    }

                                                }
                                                panelParam.Controls.Add(lb);
                                                panelParam.Controls.Add(tp);                                                
                                            }
                                        }
                                        else if (string.Equals(param.Name, "InnerXml", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (param.Attributes["Name"] != null && param.Attributes["Desc"] != null)
                                            {
                                                top++;
                                                Label lb = new Label();
                                                lb.Name = "Label" + param.Attributes["Name"].Value;
                                                lb.Left = 2;
                                                lb.Top = top * 28 - 20;
                                                lb.AutoSize = true;
                                                lb.Text = param.Attributes["Desc"].Value;

                                                top++;
                                                TextBox tp = new TextBox();
                                                tp.Name = "TextBox" + param.Attributes["Name"].Value;
                                                tp.Left = 2;
                                                tp.Top = top * 28 - 26;
                                                tp.Text = string.Empty;
                                                // InnerXml boxes are filled with the element's own
                                                // child markup, so the fragment can be written
                                                // inside ManualConfig.xml as plain XML.
                                                if (param.InnerXml != null)
                                                {
                                                    tp.Text = param.InnerXml;
                                                }
                                                tp.Width = 480;
                                                tp.Tag = "InnerXml";
                                                tp.Enabled = true;
                                                if (param.Attributes["Enabled"] != null)
                                                {
                                                    if (string.Equals(param.Attributes["Enabled"].Value.Trim(), "N", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        tp.ReadOnly = true;
                                                    }
                                                    else
                                                    {
                                                        hasParam = true;
                                                    }
                                                }
                                                panelParam.Controls.Add(lb);
                                                panelParam.Controls.Add(tp);
                                            }
                                        }
                                    }

                                    if (hasParam)
                                    {
                                        top++;
                                        Button bt = new Button();
                                        bt.Name = "btnExecConfig";
                                        bt.Left = 100;
                                        bt.Top = top * 28 - 20;
                                        bt.Width = 300;
                                        bt.Height = 26;
                                        bt.Text = "Execute And Continue";
                                        bt.Visible = false;
                                        bt.Click += new EventHandler(btnExecConfig_Click);
                                        this.panelParam.Controls.Add(bt);
                                    }

                                    // Only the first matching Node is used, and the outer break
                                    // ends the search at the first matching File.
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            return hasParam;
        }

        /// <summary>
        /// 继续处理配置文件
        /// </summary>
        /// <returns></returns>
        private bool ContinueDealConfigFiles()
        {
            // Same walk as DealConfigFiles, called from btnExecConfig_Click after the paused leaf
            // is tagged done, so it resumes with the next pending condition.
            DirectoryInfo cDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo dir = cDir.Parent;
            string configFile = string.Empty;
            if (trvTaskList.Nodes[1] != null && trvTaskList.Nodes[1].Nodes[0] != null)
            {
                string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(xmlFile);

                foreach (TreeNode n in trvTaskList.Nodes[1].Nodes[0].Nodes)
                {
                    configFile = Path.Combine(dir.FullName, n.Text);
                    m_curFilePath = configFile;

                    panelParam.Controls.Clear();
                    foreach (TreeNode x in n.Nodes)
                    {
                        if (!(x.Tag is OperateData))
                            continue;
                        OperateData operateData = (OperateData)x.Tag;
                        if (!string.Equals(operateData.Tag, "Y", StringComparison.OrdinalIgnoreCase))
                        {
                            m_curXmlCondition = x.Text;
                            m_curXmlOperateType = operateData.Type;
                            m_curIsXmlNode = operateData.IsXmlNode;
                            m_curXmlNewNodeName = operateData.NewNodeName;
                            m_curConditionInnerXml = operateData.ConditionInnerXml;
                            panelParam.Controls.Clear();
                            trvTaskList.SelectedNode = x;
                            trvTaskList.Select();
                            m_curTreeNode = x;
                            if (GetDynamicParamConfig(n.Text, m_curXmlCondition, xmlDoc, m_curXmlNewNodeName))
                            {
                                this.m_operateFileType = "Config";
                                ChangeTrvHeight(true);
                                return false;
                            }

                            this.m_operateFileType = string.Empty;
                            ChangeTrvHeight(false);

                            if (!ExecConfigFile(m_curFilePath, m_curXmlCondition, m_curXmlNameSpace, m_curXmlOperateType, m_curIsXmlNode, m_curXmlNewNodeName, m_curConditionInnerXml))
                            {
                                return false;
                            }

                            x.Tag = "Y";
                            RefreshTxtLog();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 处理配置文件（true:成功 false:执行失败)
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <returns></returns>
        private bool ExecConfigFile(string configFilePath,string nodeCondition,string xmlns, OperateType operateType,bool isXmlNode,string newNodeName,string conditionInnerXml)
        {
            // Applies one edit to a configuration file. When the condition selects a node, the
            // operation works around it. When nothing matches, an element is built from the
            // condition's last step and its markup is appended under the parent path. Field values
            // come from the TextBox controls currently in panelParam, told apart by their Tag.
            string strResult = string.Empty;
            if (!File.Exists(configFilePath))
            {
                strResult = string.Format("\r\nThe file ({0}) does not exist.", configFilePath);
                this.m_logExecute.Append(strResult);
                LogHelper.WriteLog(strResult);
                RefreshTxtLog();
                return false;
            }

            // Resets the file attributes to Normal, clearing read-only, so the Save at the end can
            // overwrite the file.
            File.SetAttributes(configFilePath, FileAttributes.Normal);
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(configFilePath);

            System.Xml.NameTable nameTable = new NameTable();
            XmlNamespaceManager xmlNamespace = new XmlNamespaceManager(nameTable);            
            // With a namespace given, conditions reach namespaced nodes through the prefix, for
            // example "/namespaceURI:configuration/namespaceURI:appSettings".
            if (!string.IsNullOrWhiteSpace(xmlns))
            {
                xmlNamespace.AddNamespace("namespaceURI", xmlns);
            }

            XmlNode node = xmlDoc.SelectSingleNode(nodeCondition, xmlNamespace);
            XmlElement newXmlElement = null;
            if (node != null)
            {
                XmlNode parentXmlNode = node.ParentNode;
                // The new element takes NewNodeName when one is given, otherwise the matched
                // node's own name.
                string newXmlNodeName = string.IsNullOrWhiteSpace(newNodeName) ? node.Name : newNodeName;
                switch (operateType)
                {
                    case OperateType.update:
                    case OperateType.updateAppend:
                        // update and updateAppend edit the matched element in place; the cast
                        // requires the condition to select an element.
                        newXmlElement = (XmlElement)node;
                        break;
                    case OperateType.updateAfter:
                        // updateAfter removes the node after the match and creates a new element;
                        // the placement switch below has no updateAfter case, so its default
                        // appends the element to the matched node's parent.
                        XmlNode nextSiblingNode = node.NextSibling;
                        if (nextSiblingNode != null && parentXmlNode != null)
                        {
                            parentXmlNode.RemoveChild(nextSiblingNode);
                        }
                        newXmlElement = xmlDoc.CreateElement(newXmlNodeName);
                        break;
                    case OperateType.delete:
                        // delete removes the match and leaves newXmlElement null, so no fields are
                        // applied and the file is saved without the node.
                        if (parentXmlNode != null)
                        {
                            parentXmlNode.RemoveChild(node);
                        }                        
                        break;
                    case OperateType.append:
                    case OperateType.appendChild:
                    case OperateType.appendParent:
                    case OperateType.insertBefore:
                    case OperateType.insertBeforeParent:
                    case OperateType.insertAfter:
                    case OperateType.insertAfterParent:
                    default:
                        newXmlElement = xmlDoc.CreateElement(newXmlNodeName);
                        break;
                }

                if (newXmlElement != null)
                {
                    foreach (Control ctl in panelParam.Controls)
                    {
                        if (ctl is TextBox)
                        {
                            string tagType = ctl.Tag.ToString();
                            string ctlText = ctl.Text;
                            if (string.Equals(tagType, "Attribute", StringComparison.OrdinalIgnoreCase))
                            {
                                string attributeName = ctl.Name.Substring(7);

                                // updateAppend adds the box text to the current attribute value
                                // unless that value already contains it. Example: "a;b" with ";c"
                                // gives "a;b;c", "a;c" with ";c" is left alone, and an empty value
                                // with ";c" gives "c" because the leading semicolon is trimmed.
                                if (operateType == OperateType.updateAppend)
                                {
                                    string nodeAttributeValue = node.Attributes[attributeName] == null ? string.Empty : node.Attributes[attributeName].Value;
                                    string appendAttributeValue = ctlText.TrimStart(';');
                                    if (!nodeAttributeValue.Contains(appendAttributeValue))
                                    {
                                        if (string.IsNullOrWhiteSpace(nodeAttributeValue) && !string.IsNullOrWhiteSpace(ctlText))
                                        {
                                            ctlText = appendAttributeValue;
                                        }
                                        newXmlElement.SetAttribute(attributeName, nodeAttributeValue + ctlText);
                                    }
                                }
                                else
                                {
                                    newXmlElement.SetAttribute(attributeName, ctlText);
                                }                                                                
                            }
                            else if (string.Equals(tagType, "InnerText", StringComparison.OrdinalIgnoreCase))
                            {
                                newXmlElement.InnerText = ctlText;
                            }
                            else if (string.Equals(tagType, "InnerXml", StringComparison.OrdinalIgnoreCase))
                            {
                                newXmlElement.InnerXml = ctlText;
                            }
                        }
                    }

                    // When ManualConfig.xml gave no ConditionInnerXml, the duplicate check looks
                    // for the new element itself, with or without its wrapper depending on
                    // isXmlNode.
                    if (string.IsNullOrWhiteSpace(conditionInnerXml))
                    {
                        conditionInnerXml = isXmlNode ? newXmlElement.OuterXml : newXmlElement.InnerXml;
                    }

                    switch (operateType)
                    {
                        // update and delete need no placement, because the change is already in
                        // the document.
                        case OperateType.update:
                            break;
                        case OperateType.delete:
                            break;
                        case OperateType.appendParent:
                            // appendParent appends the element to the grandparent of the match.
                            parentXmlNode = parentXmlNode.ParentNode;                            
                            if (parentXmlNode != null && !IsExistXml(parentXmlNode.InnerXml, conditionInnerXml, xmlns))
                            {
                                parentXmlNode.AppendChild(newXmlElement);
                                // For a contents-only insert, the element is placed and then
                                // unwrapped as text: the parent's outer-XML text of the element is
                                // replaced by its inner XML. Example: inserting <x><a/><b/></x>
                                // leaves <a/><b/> in the parent. Setting InnerXml re-parses all of
                                // the parent's children.
                                if (!isXmlNode)
                                {
                                    parentXmlNode.InnerXml = parentXmlNode.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                        case OperateType.appendChild:
                            // Each placement is skipped when IsExistXml already finds the
                            // fragment, so running the same step twice does not add it twice.
                            if (!IsExistXml(node.InnerXml, conditionInnerXml, xmlns))
                            {
                                node.AppendChild(newXmlElement);
                                if (!isXmlNode)
                                {
                                    node.InnerXml = node.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                        case OperateType.insertBefore:
                            if (parentXmlNode != null && !IsExistXml(parentXmlNode.InnerXml, conditionInnerXml, xmlns))
                            {
                                parentXmlNode.InsertBefore(newXmlElement, node);
                                if (!isXmlNode)
                                {
                                    parentXmlNode.InnerXml = parentXmlNode.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                        case OperateType.insertBeforeParent:
                            // The Parent variants treat the match's parent as the anchor and
                            // insert the element into the grandparent, before or after that
                            // parent.
                            parentXmlNode = parentXmlNode.ParentNode;
                            node = node.ParentNode;
                            if (parentXmlNode != null && node != null && !IsExistXml(parentXmlNode.InnerXml, conditionInnerXml, xmlns))
                            {
                                parentXmlNode.InsertBefore(newXmlElement, node);
                                if (!isXmlNode)
                                {
                                    parentXmlNode.InnerXml = parentXmlNode.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                        case OperateType.insertAfter:
                            if (parentXmlNode != null && !IsExistXml(parentXmlNode.InnerXml, conditionInnerXml, xmlns))
                            {
                                parentXmlNode.InsertAfter(newXmlElement, node);
                                if (!isXmlNode)
                                {
                                    parentXmlNode.InnerXml = parentXmlNode.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                        case OperateType.insertAfterParent:
                            parentXmlNode = parentXmlNode.ParentNode;
                            node = node.ParentNode;
                            if (parentXmlNode != null && node != null && !IsExistXml(parentXmlNode.InnerXml, conditionInnerXml, xmlns))
                            {
                                parentXmlNode.InsertAfter(newXmlElement, node);
                                if (!isXmlNode)
                                {
                                    parentXmlNode.InnerXml = parentXmlNode.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                        case OperateType.append:
                        default:
                            if (parentXmlNode != null && !IsExistXml(parentXmlNode.InnerXml, conditionInnerXml, xmlns))
                            {
                                parentXmlNode.AppendChild(newXmlElement);
                                if (!isXmlNode)
                                {
                                    parentXmlNode.InnerXml = parentXmlNode.InnerXml.Replace(newXmlElement.OuterXml.Trim(), newXmlElement.InnerXml.Trim());
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // No node matched: the parent path comes from GetConfigPath and the element name
                // from the last step without its predicate. Example:
                // "/configuration/appSettings/add[@key='A']" gives the parent
                // "/configuration/appSettings" and the name "add".
                XmlNodeList xmlNodeList = xmlDoc.SelectNodes(GetConfigPath(nodeCondition), xmlNamespace);                
                if (xmlNodeList != null)
                {                    
                    XmlNode parentXmlNode = null;
                    // For appendParent and insertAfterParent the markup goes into the parent of
                    // the first matched parent; the other types append inside the last matched
                    // parent.
                    if ((operateType == OperateType.appendParent || operateType == OperateType.insertAfterParent) && xmlNodeList.Count > 0)
                    {
                        parentXmlNode = xmlNodeList[0].ParentNode;                        
                    }                    
                    string nodeName = string.Empty;
                    if (nodeCondition.IndexOf("[") > 0)
                    {
                        // The arithmetic cuts between the slash after the parent path and the '['.
                        // Example: a parent path of length 26 and '[' at 30 give Substring(27, 3)
                        // = "add".
                        nodeName = nodeCondition.Substring(GetConfigPath(nodeCondition).Length + 1, nodeCondition.IndexOf("[") - GetConfigPath(nodeCondition).Length - 1);
                    }
                    else
                    {
                        nodeName = nodeCondition.Substring(GetConfigPath(nodeCondition).Length + 1);
                    }

                    newXmlElement = xmlDoc.CreateElement(nodeName);
                    if (newXmlElement != null)
                    {
                        foreach (Control ctl in panelParam.Controls)
                        {
                            if (ctl is TextBox)
                            {
                                string tagType = ctl.Tag.ToString();
                                string ctlText = ctl.Text;
                                if (string.Equals(tagType, "Attribute", StringComparison.OrdinalIgnoreCase))
                                {
                                    string attributeName = ctl.Name.Substring(7);

                                    if (operateType == OperateType.updateAppend)
                                    {
                                        // No node was found, so there is no value to append to.
                                        string nodeAttributeValue = string.Empty;
                                        string appendAttributeValue = ctlText.TrimStart(';');
                                        if (!nodeAttributeValue.Contains(appendAttributeValue))
                                        {
                                            if (string.IsNullOrWhiteSpace(nodeAttributeValue) && !string.IsNullOrWhiteSpace(ctlText))
                                            {
                                                ctlText = appendAttributeValue;
                                            }
                                            newXmlElement.SetAttribute(attributeName, nodeAttributeValue + ctlText);
                                        }
                                    }
                                    else
                                    {
                                        newXmlElement.SetAttribute(attributeName, ctlText);
                                    }                                    
                                }
                                else if (string.Equals(tagType, "InnerText", StringComparison.OrdinalIgnoreCase))
                                {
                                    newXmlElement.InnerText = ctlText;
                                }
                                else if (string.Equals(tagType, "InnerXml", StringComparison.OrdinalIgnoreCase))
                                {
                                    newXmlElement.InnerXml = ctlText;
                                }
                            }
                        }

                        try
                        {
                            // The markup is appended to InnerXml as a string rather than as a
                            // node. Nothing is added when the element has no child content, even
                            // if it carries attributes.
                            string newXmlStr = isXmlNode ? newXmlElement.OuterXml : newXmlElement.InnerXml;
                            if (!string.IsNullOrWhiteSpace(newXmlElement.InnerXml))
                            {
                                if ((operateType == OperateType.appendParent || operateType == OperateType.insertAfterParent) && xmlNodeList.Count > 0)
                                {
                                    parentXmlNode.InnerXml += newXmlStr;
                                }
                                else
                                {
                                    // With no matching parent at all the step fails, and the file
                                    // is not saved.
                                    if (xmlNodeList.Count >= 1)
                                    {
                                        xmlNodeList[xmlNodeList.Count - 1].InnerXml += newXmlStr;
                                    }
                                    else
                                    {                                        
                                        strResult = string.Format("\r\n{0} {1} {2} failed. The node does not exist, please check the node.", configFilePath, nodeCondition, operateType.ToString());
                                        this.m_logExecute.Append(strResult);
                                        LogHelper.WriteLog(strResult);
                                        return false;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {                            
                            strResult = string.Format("\r\n{0} {1} {2} failed. {3}", configFilePath, nodeCondition, operateType.ToString(), ex.ToString());
                            this.m_logExecute.Append(strResult);
                            LogHelper.WriteLog(strResult);
                            return false;
                        }
                    }
                }
            }

            // Elements made by CreateElement have no namespace, so under a default-namespace
            // parent they serialize with xmlns="". Removing that text and re-parsing lets them
            // take the parent's namespace before the file is saved.
            xmlDoc.InnerXml = xmlDoc.InnerXml.Replace("xmlns=\"\"", string.Empty);
            xmlDoc.Save(configFilePath);
            strResult = string.Format("\r\n{0} {1} {2} successfully.", configFilePath, nodeCondition, operateType.ToString());
            this.m_logExecute.Append(strResult);
            LogHelper.WriteLog(strResult);
            return true;
        }

        /// <summary>
        /// 判断parentXml中是否已经存在childXml
        /// </summary>
        /// <param name="parentXml"></param>
        /// <param name="childXml"></param>
        /// <returns></returns>
        private bool IsExistXml(string parentXml, string childXml, string xmlns)
        {
            // Compares markup as text. The namespace declaration, spaces, CR and LF are removed
            // from both, and the fragment is searched for ignoring case. The second test drops
            // "/>", so <add key="a"/> becomes <addkey="a" and is found in <addkey="a"></add>.
            // Values that differ only in spaces count as equal.
            bool result = false;
            if (!string.IsNullOrWhiteSpace(parentXml) && !string.IsNullOrWhiteSpace(childXml))
            {
                if (!string.IsNullOrWhiteSpace(xmlns))
                {
                    string nameSpace = string.Format("xmlns=\"{0}\"", xmlns);
                    parentXml = parentXml.Replace(nameSpace, string.Empty);
                    childXml = childXml.Replace(nameSpace, string.Empty);
                }
                //去除空格、换行、回车符
                parentXml = parentXml.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);
                childXml = childXml.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);
                result = parentXml.IndexOf(childXml, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    parentXml.IndexOf(childXml.Replace("/>", string.Empty), StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return result;
        }

        /// <summary>
        /// 根据条件获取父级节点
        /// </summary>
        /// <param name="nodeCondition">条件，如(page)</param>
        /// <returns></returns>
        private string GetConfigPath(string nodeCondition)
        {
            // Returns the path up to the last slash that is not inside a predicate. If the last
            // slash comes after the first '[', the text is cut there and searched again. Example:
            // for "/a/b[@v='x/y']" the last slash is inside the brackets, so "/a/b[@v='x" is
            // searched next, and its last slash comes before '[' and gives "/a".
            int indexLeft = nodeCondition.IndexOf("[");
            int indexSlash = nodeCondition.LastIndexOf("/");
            if (indexLeft == -1 || indexSlash <= indexLeft)
            {
                return nodeCondition.Substring(0, nodeCondition.LastIndexOf("/"));
            }
            else
            {
                return GetConfigPath(nodeCondition.Substring(0, nodeCondition.LastIndexOf("/")));
            }           
        }

        /// <summary>
        /// 依次处理依赖文件（直到手工输入）
        /// </summary>
        /// <returns></returns>
        private bool DealDependyFiles()
        {
            // Dependency leaves sit directly under the third top node with no product level. Each
            // pending one runs in order, with its path resolved against the parent of the base
            // folder.
            DirectoryInfo cDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo dir = cDir.Parent;
            string dependyFile = string.Empty;
            if (trvTaskList.Nodes[2] != null && trvTaskList.Nodes[2].Nodes.Count > 0 && trvTaskList.Nodes[2].Nodes[0] != null)
            {
                string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(xmlFile);

                foreach (TreeNode n in trvTaskList.Nodes[2].Nodes)
                {
                    if (!string.Equals(n.Tag.ToString(), "Y", StringComparison.OrdinalIgnoreCase))
                    {
                        dependyFile = Path.Combine(dir.FullName, n.Text);
                        m_curFilePath = dependyFile;
                        panelParam.Controls.Clear();
                        trvTaskList.SelectedNode = n;
                        trvTaskList.Select();
                        m_curTreeNode = n;

                        // A program with parameters pauses the pass so the user can set its
                        // arguments; a program without them runs with none.
                        if (GetDynamicParamDependyFiles(n.Text, xmlDoc))
                        {
                            this.m_operateFileType = "Dependy";
                            ChangeTrvHeight(true);
                            return false;
                        }

                        this.m_operateFileType = string.Empty;
                        ChangeTrvHeight(false);

                        if (!ExeDependyFile(dependyFile, false))
                        {
                            RefreshTxtLog();
                            return false;
                        }

                        n.Tag = "Y";
                        RefreshTxtLog();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 继续依次处理依赖文件（直到手工输入）
        /// </summary>
        /// <returns></returns>
        private bool ContinueDealDependyFiles()
        {
            // Same walk as DealDependyFiles, called after a resumed program has been tagged done.
            DirectoryInfo cDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo dir = cDir.Parent;
            string dependyFile = string.Empty;
            if (trvTaskList.Nodes[2] != null && trvTaskList.Nodes[2].Nodes[0] != null)
            {
                string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(xmlFile);

                foreach (TreeNode n in trvTaskList.Nodes[2].Nodes)
                {
                    if (!string.Equals(n.Tag.ToString(), "Y", StringComparison.OrdinalIgnoreCase))
                    {
                        trvTaskList.SelectedNode = n;
                        trvTaskList.Select();
                        dependyFile = Path.Combine(dir.FullName, n.Text);
                        m_curFilePath = dependyFile;
                        m_curTreeNode = n;
                        panelParam.Controls.Clear();
                        if (GetDynamicParamDependyFiles(n.Text, xmlDoc))
                        {
                            this.m_operateFileType = "Dependy";
                            ChangeTrvHeight(true);
                            return false;
                        }

                        this.m_operateFileType = string.Empty;
                        ChangeTrvHeight(false);

                        if (!ExeDependyFile(dependyFile, false))
                        {
                            RefreshTxtLog();
                            return false;
                        }

                        n.Tag = "Y";
                        RefreshTxtLog();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 动态生成部分参数输入框及执行按钮
        /// </summary>
        /// <param name="fileName">数据脚本文件名</param>
        private bool GetDynamicParamDependyFiles(string fileName, System.Xml.XmlDocument xmlDoc)
        {
            // Looks for File entries directly under the first DependyFilesList, not under a
            // product. Otherwise it builds the same labels, boxes and hidden button as
            // GetDynamicParamDB, with the button wired to btnExecDependyFile_Click.
            bool hasParam = false;
            int top = 0;
            XmlNodeList nodeList = xmlDoc.SelectSingleNode("//DependyFilesList").ChildNodes;
            if (nodeList != null)
            {
                foreach (XmlNode n in nodeList)
                {
                    if (n.Name == "File")
                    {
                        if (n.Attributes["Name"].Value == fileName)
                        {
                            foreach (XmlNode param in n.ChildNodes)
                            {
                                if (param.Name == "Parameters")
                                {
                                    if (param.ChildNodes.Count > 0)
                                    {
                                        foreach (XmlNode pa in param.ChildNodes)
                                        {
                                            if (pa.Name == "Parameter")
                                            {
                                                top++;
                                                Label lb = new Label();
                                                lb.Name = "Label" + pa.Attributes["Name"].Value;
                                                lb.Left = 2;
                                                lb.Top = top * 28 - 20;
                                                lb.AutoSize = true;
                                                lb.Text = pa.Attributes["Desc"].Value;

                                                top++;
                                                TextBox tp = new TextBox();
                                                tp.Name = "TextBox" + pa.Attributes["Name"].Value;
                                                tp.Left = 2;
                                                tp.Top = top * 28 - 26;
                                                tp.Text = pa.Attributes["Value"].Value;
                                                tp.Width = 480;
                                                tp.Enabled = true;
                                                if (pa.Attributes["Enabled"] != null)
                                                {
                                                    if (string.Equals(pa.Attributes["Enabled"].Value.Trim(), "N", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        tp.ReadOnly = true;
                                                    }
                                                }                                                
                                                panelParam.Controls.Add(lb);
                                                panelParam.Controls.Add(tp);
                                                hasParam = true;
                                            }
                                        }

                                        if (hasParam)
                                        {
                                            top++;
                                            Button bt = new Button();
                                            bt.Name = "btnExecDependyFile";
                                            bt.Left = 100;
                                            bt.Top = top * 28 - 20;
                                            bt.Width = 300;
                                            bt.Height = 26;
                                            bt.Text = "Execute And Continue";
                                            bt.Visible = false;
                                            bt.Click += new EventHandler(btnExecDependyFile_Click);
                                            this.panelParam.Controls.Add(bt);
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
            }

            return hasParam;
        }

        /// <summary>
        /// 执行依赖文件
        /// </summary>
        /// <param name="dependyFile">依赖文件路径</param>
        /// <returns></returns>
        private bool ExeDependyFile(string dependyFile, bool hasParam)
        {
            // Starts the file itself as the process and blocks until it exits. Exit code 0 counts
            // as success; any other code is logged and reported as failure.
            if (!File.Exists(dependyFile))
            {
                m_logExecute.Append("\r\n" + dependyFile + " File not exists.");
                LogHelper.WriteLog("\r\n" + dependyFile + " File not exists.");
                RefreshTxtLog();
                return false;
            }

            FileInfo fileInfo = new FileInfo(dependyFile);
            Process proc = new Process();
            proc.StartInfo.FileName = dependyFile;
            string dependyFileArg = string.Empty;
            if (hasParam)
            {
                foreach (Control ctl in panelParam.Controls)
                {
                    if (ctl is TextBox)
                    {
                        // The arguments are every text box's raw text, each prefixed by a dash, in
                        // panel order. Example: boxes "x" and "y" give " -x -y". Read-only boxes
                        // are included.
                        dependyFileArg += " -" + ctl.Text;
                    }
                }

                if (!string.IsNullOrWhiteSpace(dependyFileArg))
                {
                    proc.StartInfo.Arguments = dependyFileArg;
                }
            }
            proc.Start();
            proc.WaitForExit();
            // ExitCode is read before Close, because Close releases the process information it
            // comes from.
            int exitCode = proc.ExitCode;
            proc.Close();
            if (exitCode != 0)
            {
                m_logExecute.Append("\r\n" + trvTaskList.SelectedNode.Text + " Executed fail. Exit code: " + exitCode);
                LogHelper.WriteLog("\r\n" + trvTaskList.SelectedNode.Text + " Executed fail. Exit code: " + exitCode);
                RefreshTxtLog();
                return false;
            }
            m_logExecute.Append("\r\n" + trvTaskList.SelectedNode.Text + " Executed successfully.");
            LogHelper.WriteLog("\r\n" + trvTaskList.SelectedNode.Text + " Executed successfully.");
            RefreshTxtLog();
            return true;
        }

        /// <summary>
        /// 弹出提示框
        /// </summary>
        /// <param name="info"></param>
        private void ShowInformation(string info)
        {
            // Resets the cursor first, since callers may still have the wait cursor set by
            // SetBtnStatus(false).
            this.Cursor = Cursors.Default;
            MessageBox.Show(info, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        private void ShowAlert(string message)
        {
            this.Cursor = Cursors.Default;
            MessageBox.Show(message, "Alert", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        private void ShowError(string message)
        {
            this.Cursor = Cursors.Default;
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 设置按钮状态
        /// </summary>
        /// <param name="isEnabled"></param>
        private void SetBtnStatus(bool isEnabled)
        {
            // Next is disabled while a pass runs so a second click cannot start another run, and
            // the wait cursor shows that the work is blocking.
            btnNext.Enabled = isEnabled;
            this.Cursor = isEnabled ? Cursors.Default : Cursors.WaitCursor;
        }

        /// <summary>
        /// 刷新Log文本框
        /// </summary>
        private void RefreshTxtLog()
        {
            // Copies the whole log, moves the caret to its end and scrolls there.
            // Application.DoEvents then processes pending messages, so the window repaints during
            // the long synchronous passes.
            txtLog.Text = m_logExecute.ToString();
            txtLog.SelectionStart = txtLog.Text.Length;
            txtLog.ScrollToCaret();
            Application.DoEvents();
        }

        /// <summary>
        /// 第一次更新成功后记录更新信息
        /// </summary>
        /// <returns></returns>
        private bool OnlyFirstUpdateDone()
        {
            // Reads the first Product under Products in ManualConfig.xml. For a SqlServer product
            // it inserts a "<Version>_BEGIN" row into PATCH_UPDATE_LOG unless one already exists,
            // so repeated runs record it once. Example: Version "X" gives PATCH_ID "X_BEGIN".
            // Other database types succeed without writing, and a missing Product node logs an
            // error.
            string xmlFile = Path.Combine(Application.StartupPath, "ManualConfig.xml");
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.Load(xmlFile);

            XmlNode xmlNode = xmlDoc.DocumentElement.SelectSingleNode("Products").SelectSingleNode("Product");
            if (xmlNode != null)
            {
                if (xmlNode.Attributes["DBType"].Value.Trim() == "SqlServer")
                {
                    string productName = xmlNode.Attributes["Name"].Value.Trim();
                    string strConn = GetSqlServerConnStr(productName);

                    string version = xmlNode.Attributes["Version"].Value.Trim();
                    string sqlText = string.Format("IF NOT EXISTS(SELECT PATCH_ID FROM PATCH_UPDATE_LOG WHERE PATCH_ID = '{0}_BEGIN') BEGIN INSERT INTO PATCH_UPDATE_LOG VALUES ( GETDATE(), N'{0}_BEGIN', N'', N' ' ) END", version.Replace("'", "''"));

                    if (new SqlServerDBUtility(strConn).ExecuteSqlNonQuery(sqlText))
                    {
                        return true;
                    }
                    else
                    {
                        this.m_logExecute.Append("\r\nInsert first update info error!");
                        LogHelper.WriteLog("\r\nInsert first update info error!");
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                this.m_logExecute.Append("\r\nProduct Node of ManualConfig.xml is analyzed wrong!\r\nThe file(ManualConfig.xml) may be not exist!");
                LogHelper.WriteLog("\r\nProduct Node of ManualConfig.xml is analyzed wrong!\r\nThe file(ManualConfig.xml) may be not exist!");
                return false;
            }
        }

       
    }
}
