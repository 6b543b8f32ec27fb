/*
 * Implements the first step of an upgrade wizard. It reads ManualConfig.xml beside the executable,
 * and when the first //Root/DBFileList/Product has a file child it builds one tab per product
 * element, pre-filled from the GAIA.CORE connection string in the sibling Web or WebMobile
 * web.config. All settings live in m_hsConn under the product name plus a digit, 1 to 5. The
 * single grpDBConn group box moves onto whichever tab is selected: its boxes are filled from the
 * table on a tab change and written back on Leave. Unless skipped, Next tests each tab's
 * connection and then passes the table to FormStep2; with no files listed, Load goes straight to
 * FormStep2.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Xml;
using System.Diagnostics;
using System.Configuration;
using System.Web.Configuration;
using System.Text.RegularExpressions;

namespace UpgradeTool
{
    public class FormStep1 : Form
    {
        /// <summary>
        /// Reads and writes m_connStr. ValidateDBConn overwrites it with the string built for each
        /// tab it checks, and ValidSQLServer reads it through this property, so after Next it holds
        /// the string of the last tab tested.
        /// </summary>
        public string ConnStr
        {
            get { return m_connStr; }
            set { m_connStr = value; }
        }
        
        string m_connStr = "";

        /// <summary>
        /// Product names in the order Load meets them. The array holds 10, so an eleventh product
        /// element makes the index throw inside Load's try, which shows the alert and disables the
        /// buttons.
        /// </summary>
        private string[] m_connList = new string[10];

        /// <summary>
        /// Per-product settings keyed by product name plus one digit: 1 is the database type as a
        /// number string when it parses, 2 the server, 3 the database, 4 the user and 5 the
        /// password. For a product named Core the keys are Core1 to Core5. This same Hashtable is
        /// assigned to FormStep2's HsConn on both exits.
        /// </summary>
        private Hashtable m_hsConn = new Hashtable();

        private System.ComponentModel.IContainer components = null;

        private Label lblDBConn; 
        private GroupBox grpDBConn;
        private Label lblDBServer;
        private Label lblDBType;
        private RadioButton radioOrcl;
        private RadioButton radioSQl;
        private Button btnNext;
        private Button btnNoDB;
        private Button btnClose;
        private Label lblPassword;
        private Label lblUser;
        private Label lblDatabase;
        private TextBox txtPassword;
        private TextBox txtUser;
        private TextBox txtDatabase;
        private TextBox txtDBServer;
        private TabControl tabProduct;
        private TabPage tabPageProduct;
        private Label lblSqlServer;
        private Label lblOracle;
        private CheckBox chkSkipDB;

        public FormStep1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks the first control to focus: the skip box when it is shown, else the server box
        /// when editable (SQL Server tabs), else the database box when editable.
        /// </summary>
        private void FormStep1_Activated(object sender, EventArgs e)
        {
            if (chkSkipDB.Visible)
            {
                chkSkipDB.Focus();
            }
            else
            {
                if (!txtDBServer.ReadOnly)
                {
                    txtDBServer.Focus();
                }
                else
                {
                    if (!txtDatabase.ReadOnly)
                    {
                        txtDatabase.Focus();
                    }
                }
            }
        }

        private void FormStep1_Load(object sender, EventArgs e)
        {
            string filePathXml = Path.Combine(Application.StartupPath, "ManualConfig.xml");
            // A missing file only logs here, disposes the form and ends Load.
            if (!File.Exists(filePathXml))
            {
                LogHelper.WriteLog(string.Format("The config file does not exist.\r\n({0})", filePathXml));
                Dispose();
                Close();
                return;
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(filePathXml);

                // When no file element exists under the first //Root/DBFileList/Product, the form
                // hides and opens FormStep2 directly. btnNoDB_Click returns only after that modal
                // dialog closes, and then this form closes.
                if (!hasDBUpgrade(xmldoc))
                {
                    this.Hide();
                    btnNoDB_Click(null, null);
                    Close();
                    Dispose();
                    return;
                }

                XmlNodeList nodelistParent = xmldoc.DocumentElement.ChildNodes;
                // Removes the designer's placeholder Product tab; one tab per product element is
                // added below.
                tabProduct.TabPages.Clear();
                int i = 0;
                // Only the children of the document element's first child are scanned, and only
                // those named product, compared case-insensitively. A missing Name or DBType
                // attribute throws, and the catch below reports it.
                foreach (XmlNode node in nodelistParent[0].ChildNodes)
                {
                    if (node.Name.ToLower() == "product")
                    {
                        string productName = node.Attributes["Name"].Value;
                        m_connList[i++] = productName;

                        string tmpDBType = node.Attributes["DBType"].Value;
                        DBType dbType = DBType.SqlServer;
                        // Enum.TryParse accepts a member name or a number; on success a name is
                        // stored as the string of its integer. On failure the raw attribute text
                        // is stored and dbType holds the enum's default value, so the later
                        // Convert.ToInt32 calls throw unless that text is numeric.
                        if (Enum.TryParse(tmpDBType, out dbType))
                        {
                            tmpDBType = ((int)dbType).ToString();
                        }

                        // Add throws on a duplicate key, so two product elements with the same
                        // Name end in the catch below.
                        m_hsConn.Add(productName + "1", tmpDBType);

                        string tmpDBServer = string.Empty;
                        string tmpDBName = string.Empty;
                        string tmpUser = string.Empty;
                        string tmpPwd = string.Empty;

                        //获取当前产品数据库文件
                        DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                        // The web.config is looked for in the parent of the application base
                        // folder, first under Web and then under WebMobile. When neither exists
                        // the message is shown, and the lookup still runs with the WebMobile path.
                        string strWebFilePath = Path.Combine(di.Parent.FullName, "Web\\web.config");
                        if (!File.Exists(strWebFilePath))
                        {
                            strWebFilePath = Path.Combine(di.Parent.FullName, "WebMobile\\web.config");
                        }

                        if (!File.Exists(strWebFilePath))
                        {
                            ShowInformation(string.Format("The config file does not exist.\r\n({0})\r\nThe database connection string could not be loaded.", strWebFilePath));
                        }

                        //获取数据库配置信息
                        string connStr = GetDBConnStr(strWebFilePath, "GAIA.CORE", dbType);

                        if (dbType == DBType.SqlServer)
                        {
                            if (!string.IsNullOrWhiteSpace(connStr))
                            {
                                // Each ;-separated part is split on =, and the value is the text
                                // after the first = up to any second one. For
                                // Server=db01;Database=core;User id=sa;Password=x this gives
                                // server db01, database core and user sa. The password is never
                                // taken from the file, so key 5 starts empty.
                                string[] strArray = connStr.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string info in strArray)
                                {
                                    string[] infoList = info.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (infoList != null && infoList.Length > 1)
                                    {
                                        string key = infoList[0].Trim();
                                        string val = infoList[1].Trim();
                                        if (string.Equals(key, "Server", StringComparison.OrdinalIgnoreCase))
                                        {
                                            tmpDBServer = val;
                                        }
                                        else if (string.Equals(key, "Database", StringComparison.OrdinalIgnoreCase))
                                        {
                                            tmpDBName = val;
                                        }
                                        else if (string.Equals(key, "User id", StringComparison.OrdinalIgnoreCase))
                                        {
                                            tmpUser = val;
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(connStr))
                            {
                                string[] strArray = connStr.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string info in strArray)
                                {
                                    string[] infoList = info.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (infoList != null && infoList.Length > 1)
                                    {
                                        // Oracle descriptors nest several = inside one ;-separated
                                        // part, so every adjacent pair of tokens is tested as key
                                        // and value. In
                                        // (CONNECT_DATA=(SID=ORCL)(SERVER=DEDICATED)) the token
                                        // (SID is followed by ORCL)(SERVER, and removing )(SERVER
                                        // leaves ORCL as the database. The server stays empty, and
                                        // its box is read-only for Oracle.
                                        for (int j = 0; j < infoList.Length - 1; j++)
                                        {
                                            string key = infoList[j].Trim();
                                            string val = infoList[j + 1].Trim();

                                            if (string.Equals(key, "(SID", StringComparison.OrdinalIgnoreCase))
                                            {
                                                tmpDBName = val.Replace(")(SERVER", string.Empty);
                                            }
                                            else if (string.Equals(key, "User ID", StringComparison.OrdinalIgnoreCase))
                                            {
                                                tmpUser = val;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // All five keys are written for every product, even when nothing was
                        // parsed, so the ToString calls on them in the handlers find a value.
                        m_hsConn.Add(productName + "2", tmpDBServer);
                        m_hsConn.Add(productName + "3", tmpDBName);
                        m_hsConn.Add(productName + "4", tmpUser);
                        m_hsConn.Add(productName + "5", tmpPwd);
                        // The tab's Name and Text are both the product name; the handlers rebuild
                        // the m_hsConn keys from the Name.
                        tabProduct.TabPages.Add(productName, productName);
                    }
                }

                if (tabProduct.TabPages.Count > 0)
                {
                    // grpDBConn is one shared control, and adding it to a tab moves it there
                    // because a control has one parent. The radio buttons are disabled so that the
                    // type comes only from the config.
                    tabProduct.TabPages[0].Controls.Add(grpDBConn);
                    InitTabPage(tabProduct.TabPages[0].Text);
                    radioOrcl.Enabled = false;
                    radioSQl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or parsing ends here. Next and btnNoDB are disabled,
                // leaving Close as the way out.
                ShowAlert(string.Format("Load config file error.\r\n({0})\r\n{1}", filePathXml, ex.Message));
                btnNext.Enabled = false;
                btnNoDB.Enabled = false;
            }

        }

        private void chkSkipDB_CheckedChanged(object sender, EventArgs e)
        {
            // Hiding the tabs is the only effect here; btnNext_Click reads the checkbox itself to
            // decide whether to skip validation.
            tabProduct.Visible = !chkSkipDB.Checked;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // After the loop this holds only the last tab's result, and it stays false when the
            // database step is skipped.
            bool bolIsValidDB = false;

            bool bolIsSkipDB = chkSkipDB.Checked;
            if (bolIsSkipDB == false)
            {
                foreach (TabPage tabPage in tabProduct.TabPages)
                {
                    // Each tab's own values in m_hsConn are checked, the ones ValidateDBConn builds
                    // its connection from. Oracle has no server box to fill.
                    if (Convert.ToInt32(m_hsConn[tabPage.Name + "1"].ToString()) == (int)DBType.SqlServer && m_hsConn[tabPage.Name + "2"].ToString().Trim() == "")
                    {
                        ShowInformation("Please input Database Server.");
                        return;
                    }
                    if (m_hsConn[tabPage.Name + "3"].ToString().Trim() == "")
                    {
                        ShowInformation("Please input Database.");
                        return;
                    }

                    // A failed connection asks whether to go on. OK moves to the next tab; Cancel
                    // selects the failing tab and stays on this form.
                    bolIsValidDB = ValidateDBConn(tabPage.Name);
                    DialogResult dr = DialogResult.OK;
                    if (bolIsValidDB == false)
                    {
                        dr = MessageBox.Show("Connect to database failed!\r\nAre you sure to continue the next step?", "Confirm", MessageBoxButtons.OKCancel);
                    }

                    if (bolIsValidDB == false && dr != DialogResult.OK)
                    {
                        tabProduct.TabPages[tabPage.Name].Select();
                        tabProduct.SelectTab(tabPage.Name);
                        return;
                    }
                }
            }

            // FormStep2 runs modally, so this form is closed and disposed only after it returns.
            this.Hide();
            FormStep2 frm = new FormStep2();
            frm.BolIsSkipDB = bolIsSkipDB;
            frm.HsConn = m_hsConn;
            frm.BolIsValidDB = bolIsValidDB;
            frm.ShowDialog();
            this.Close();
            this.Dispose();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Dispose();
            this.Close();
        }

        private void tabProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refills the shared boxes from the new tab's keys and moves grpDBConn onto it. The
            // steps match InitTabPage apart from that move.
            if (tabProduct.TabPages.Count > 0)
            {
                string tabKey = tabProduct.SelectedTab.Name;
                if (Convert.ToInt32(m_hsConn[tabKey + "1"].ToString()) == (int)DBType.SqlServer)
                {
                    radioSQl.Checked = true;
                    radioOrcl.Checked = false;                 
                    txtDBServer.ReadOnly = false;
                }
                else
                {
                    // Checking radioOrcl also unchecks radioSQl, since both sit in grpDBConn.
                    radioOrcl.Checked = false;
                    radioOrcl.Checked = true;
                    txtDBServer.ReadOnly = true; 
                }
                txtDBServer.Text = m_hsConn[tabKey + "2"].ToString();
                txtDatabase.Text = m_hsConn[tabKey + "3"].ToString();
                txtUser.Text = m_hsConn[tabKey + "4"].ToString();
                txtPassword.Text = m_hsConn[tabKey + "5"].ToString();

                tabProduct.SelectedTab.Controls.Add(grpDBConn);
            }
        }

        /// <summary>
        /// Each Leave handler stores its box's text under the selected tab's key, so typed values
        /// reach m_hsConn only when focus leaves the box. ValidateDBConn and btnNext_Click read the
        /// table, not the boxes.
        /// </summary>
        private void txtDBServer_Leave(object sender, EventArgs e)
        {
            m_hsConn[tabProduct.SelectedTab.Name + "2"] = txtDBServer.Text;
        }

        private void txtDatabase_Leave(object sender, EventArgs e)
        {
            m_hsConn[tabProduct.SelectedTab.Name + "3"] = txtDatabase.Text;
        }

        private void txtUser_Leave(object sender, EventArgs e)
        {
            m_hsConn[tabProduct.SelectedTab.Name + "4"] = txtUser.Text;
        }

        private void txtPassword_Leave(object sender, EventArgs e)
        {
            m_hsConn[tabProduct.SelectedTab.Name + "5"] = txtPassword.Text;
        }

        private void btnNoDB_Click(object sender, EventArgs e)
        {
            // Only the settings table is passed; BolIsSkipDB and BolIsValidDB are not set here.
            // The button is hidden in the designer, so Load's call is how this runs.
            FormStep2 frm = new FormStep2();
            frm.HsConn = m_hsConn;
            frm.ShowDialog();
        }

        private bool hasDBUpgrade(XmlDocument xmldoc)
        {
            bool ret = false;

            // SelectSingleNode returns only the first matching Product. The result is true once
            // one of its children is named file (case-insensitive) and false when the path is
            // absent.
            XmlNode productNode = xmldoc.SelectSingleNode("//Root/DBFileList/Product");
            if (productNode != null)
            {
                foreach (XmlNode node in productNode.ChildNodes)
                {
                    if (node.Name.ToLower() == "file")
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        private static WebConfigurationFileMap CreateFileMap(string physicalDir)
        {
            // Maps the virtual path /config to physicalDir\config, and / to physicalDir itself
            // with web.config as its file name, both as application roots. A configuration opened
            // at /config then inherits the root web.config's settings.
            WebConfigurationFileMap fileMap = new WebConfigurationFileMap();

            // Add entries to the VirtualDirectories collection. 
            VirtualDirectoryMapping vdm = new VirtualDirectoryMapping(physicalDir + @"\config", true);

            fileMap.VirtualDirectories.Add("/config", vdm);

            // Add the root Web directory.
            VirtualDirectoryMapping vdm2 = new VirtualDirectoryMapping(physicalDir, true, "web.config");
            fileMap.VirtualDirectories.Add("/", vdm2);

            return fileMap;
        }

        private string GetDBConnStr(string filePath, string name, DBType dbType)
        {
            string connStr = string.Empty;

            // An empty or blank name skips the lookup and returns an empty string.
            if (!string.IsNullOrWhiteSpace(name))
            {
                try
                {
                    // The path is lowercased and its \web.config suffix removed to get the folder;
                    // C:\App\Web\web.config becomes c:\app\web.
                    string physicalDir = filePath.ToLower().Replace(@"\web.config", "");
                    WebConfigurationFileMap fileMap = CreateFileMap(physicalDir);

                    Configuration webConfig = WebConfigurationManager.OpenMappedWebConfiguration(fileMap, "/config");
                    ConnectionStringsSection connStringsSection = (ConnectionStringsSection)webConfig.GetSection("connectionStrings");

                    if (connStringsSection != null)
                    {
                        // The loop does not stop on a match, so when names repeat the last entry
                        // wins.
                        foreach (ConnectionStringSettings config in connStringsSection.ConnectionStrings)
                        {
                            if (string.Equals(config.Name, name, StringComparison.OrdinalIgnoreCase))
                            {
                                connStr = config.ConnectionString;
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure opening or reading the configuration shows a message and returns
                    // the empty string. The message names sqlConn.config or oracleConn.config
                    // beside the web.config, chosen by dbType.
                    string txtName = dbType == DBType.SqlServer ? "sqlConn.config" : "oracleConn.config";
                    string strConfigFilePath = filePath.ToLower().Replace("web.config", txtName);
                    ShowInformation(string.Format("The config file does not exist or invalid.\r\n({0})\r\nThe database connection string could not be loaded.", strConfigFilePath));
                }
            }

            return connStr;
        }

        /// <summary>
        /// Called from Load for the first tab. It needs all five keys for tabKey, and the key 1
        /// value must be numeric or Convert.ToInt32 throws.
        /// </summary>
        private void InitTabPage(string tabKey)
        {
            if (Convert.ToInt32(m_hsConn[tabKey+"1"].ToString()) == (int)DBType.SqlServer)
            {
                radioSQl.Checked = true;
                radioOrcl.Checked = false;
                txtDBServer.ReadOnly = false;
            }
            else
            {
                radioOrcl.Checked = false;
                radioOrcl.Checked = true;
                txtDBServer.ReadOnly = true;               
            }
            txtDBServer.Text = m_hsConn[tabKey + "2"].ToString();
            txtDatabase.Text = m_hsConn[tabKey + "3"].ToString();
            txtUser.Text = m_hsConn[tabKey + "4"].ToString();
            txtPassword.Text = m_hsConn[tabKey + "5"].ToString();
        }

        private bool ValidateDBConn(string tabKey)
        {
            string connAddrMsg = string.Empty;
            // The built string is stored in m_connStr before any test because ValidSQLServer reads
            // it through ConnStr; connAddrMsg is only logged.
            m_connStr = CommonUtility.GetDBConnStr(tabKey, m_hsConn, out connAddrMsg);

            try
            {
                if (Convert.ToInt32(m_hsConn[tabKey + "1"].ToString()) == (int)DBType.SqlServer)
                {
                    LogHelper.WriteLog("Try to connect DB: " + connAddrMsg);
                    SqlConnection conn = new SqlConnection(m_connStr);
                    try
                    {
                        // Open and Close only prove the login works; the follow-up check then runs
                        // a query.
                        conn.Open();
                        conn.Close();

                        //校验数据库用户权限是否正常
                        if (!ValidSQLServer())
                        {
                            LogHelper.WriteLog("DB connect test error!");
                            return false;
                        }
                     
                        LogHelper.WriteLog("DB connect test success!");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("DB connect test error!" + "\r\nException:" + ex.ToString());
                        ShowInformation("Connect " + tabKey + " database error!" + "\r\nDetail message:" + ex.Message);
                        return false;
                    }
                }
                else
                {
                    LogHelper.WriteLog("Try to connect DB: " + connAddrMsg);
                    OracleConnection conn = new OracleConnection(m_connStr);
                    try
                    {
                        conn.Open();
                        conn.Close();

                        //校验SQLPlus用户权限是否正常
                        if (!ValidOracleSQLPlus(m_hsConn[tabKey + "4"].ToString(), m_hsConn[tabKey + "5"].ToString(), m_hsConn[tabKey + "3"].ToString()))
                        {
                            LogHelper.WriteLog("DB connect test error!");
                            return false;
                        }

                        LogHelper.WriteLog("DB connect test success!");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("DB connect test error!" + "\r\nException:" + ex.ToString());
                        ShowInformation("Connect " + tabKey + " database error!" + "\r\nDetail message:" + ex.Message);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the two inner tries, such as a non-numeric type in key
                // 1 or a connection string that the SqlConnection or OracleConnection constructor
                // rejects.
                LogHelper.WriteLog("DB connect test error!" + "\r\nException:" + ex.ToString());
                ShowInformation("Connect " + tabKey + " database error!" + "\r\nDetail message:" + ex.Message);
                return false;
            }
        }


        private bool ValidSQLServer()
        {
            bool result = false;

            try
            {
                string strSql = "select 1";
                // result becomes true only when ExecuteSqlNonQuery returns true for select 1 run
                // with ConnStr.
                result = new SqlServerDBUtility(ConnStr).ExecuteSqlNonQuery(strSql);
            }
            catch (Exception ex1)
            {
                if (!result)
                {
                    throw new Exception("Execute database SQL statement or SQL files failed!\r\nPlease check the error logs for details in the log file(in [Upgrade] subdirectory of the installation directory)!", ex1);
                }
            }
            finally
            {
                // The finally throws whenever result is false, both after a false return and after
                // an exception, so this exception replaces the one thrown from the catch. The
                // method therefore returns only true.
                if (!result)
                {
                    Exception ex2 = new Exception("Valid execute SQL error.");
                    LogHelper.WriteLog(ex2);
                    throw ex2;
                }
            }

            return result;
        }

        private bool ValidOracleSQLPlus(string user, string password, string database)
        {
            // Builds one quoted argument of the form user/password@database; for user scott,
            // password pw and database ORCL it becomes "scott/pw@ORCL" with a space on each side.
            string args = " \"{0}/{1}@{2}\" ";
            args = string.Format(args, EscapeArgument(user, false), EscapeArgument(password, false), EscapeArgument(database, true));

            Process p = new Process();

            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.FileName = "sqlplus.exe";
            p.StartInfo.Arguments = args;
            // UseShellExecute must be false for RedirectStandardOutput to be allowed; the
            // redirected output is never read here.
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;

            try
            {
                p.Start();
                // Success means only that the process started and exited; its exit code and output
                // are not inspected. Start throws when sqlplus.exe cannot be found, and the catch
                // reports that.
                p.WaitForExit();
                p.Close();
                return true;
            }
            catch
            {
                ShowInformation("SqlPlus.exe does not exist.\r\nPlease install Oracle client application.");
                return false;
            }

        }

        private static string EscapeArgument(string value, bool beforeClosingQuote)
        {
            // Null or empty input is returned unchanged, and string.Format prints null as nothing.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Applies the Windows command-line quoting rule: the backslashes before each double
            // quote are doubled and the quote itself is escaped. So a\"b becomes a\\\"b, and p"w
            // becomes p\"w.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            if (beforeClosingQuote)
            {
                // Only the database sits right before the closing quote, so its trailing
                // backslashes are doubled to keep them from escaping that quote: db\ becomes db\\.
                escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            }
            return escaped;
        }


        private void ShowInformation(string info)
        {
            // Each message helper first restores the default cursor, then shows a modal box that
            // blocks until it is dismissed.
            this.Cursor = Cursors.Default;
            System.Windows.Forms.MessageBox.Show(info, "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private void ShowAlert(string message)
        {
            this.Cursor = Cursors.Default;
            MessageBox.Show(message, "Alert", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void ShowError(string message)
        {
            this.Cursor = Cursors.Default;
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose, where disposing is
            // true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormStep1));
            this.lblDBConn = new System.Windows.Forms.Label();
            this.grpDBConn = new System.Windows.Forms.GroupBox();
            this.lblOracle = new System.Windows.Forms.Label();
            this.lblSqlServer = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.txtDBServer = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.radioOrcl = new System.Windows.Forms.RadioButton();
            this.radioSQl = new System.Windows.Forms.RadioButton();
            this.lblDBServer = new System.Windows.Forms.Label();
            this.lblDBType = new System.Windows.Forms.Label();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnNoDB = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.tabProduct = new System.Windows.Forms.TabControl();
            this.tabPageProduct = new System.Windows.Forms.TabPage();
            this.chkSkipDB = new System.Windows.Forms.CheckBox();
            this.grpDBConn.SuspendLayout();
            this.tabProduct.SuspendLayout();
            this.tabPageProduct.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDBConn
            // 
            this.lblDBConn.AutoSize = true;
            this.lblDBConn.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblDBConn.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblDBConn.Location = new System.Drawing.Point(18, 9);
            this.lblDBConn.Name = "lblDBConn";
            this.lblDBConn.Size = new System.Drawing.Size(191, 16);
            this.lblDBConn.TabIndex = 0;
            this.lblDBConn.Text = "Set Database Connection";
            // 
            // grpDBConn
            // 
            this.grpDBConn.Controls.Add(this.lblOracle);
            this.grpDBConn.Controls.Add(this.lblSqlServer);
            this.grpDBConn.Controls.Add(this.txtPassword);
            this.grpDBConn.Controls.Add(this.txtUser);
            this.grpDBConn.Controls.Add(this.txtDatabase);
            this.grpDBConn.Controls.Add(this.txtDBServer);
            this.grpDBConn.Controls.Add(this.lblPassword);
            this.grpDBConn.Controls.Add(this.lblUser);
            this.grpDBConn.Controls.Add(this.lblDatabase);
            this.grpDBConn.Controls.Add(this.radioOrcl);
            this.grpDBConn.Controls.Add(this.radioSQl);
            this.grpDBConn.Controls.Add(this.lblDBServer);
            this.grpDBConn.Controls.Add(this.lblDBType);
            this.grpDBConn.Location = new System.Drawing.Point(23, 16);
            this.grpDBConn.Name = "grpDBConn";
            this.grpDBConn.Size = new System.Drawing.Size(452, 202);
            this.grpDBConn.TabIndex = 11;
            this.grpDBConn.TabStop = false;
            // 
            // lblOracle
            // 
            this.lblOracle.AutoSize = true;
            this.lblOracle.Location = new System.Drawing.Point(284, 29);
            this.lblOracle.Name = "lblOracle";
            this.lblOracle.Size = new System.Drawing.Size(50, 16);
            this.lblOracle.TabIndex = 32;
            this.lblOracle.Text = "Oracle";
            // 
            // lblSqlServer
            // 
            this.lblSqlServer.AutoSize = true;
            this.lblSqlServer.Location = new System.Drawing.Point(178, 29);
            this.lblSqlServer.Name = "lblSqlServer";
            this.lblSqlServer.Size = new System.Drawing.Size(82, 16);
            this.lblSqlServer.TabIndex = 31;
            this.lblSqlServer.Text = "SQL Server";
            // 
            // txtPassword
            // 
            this.txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPassword.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.txtPassword.Location = new System.Drawing.Point(161, 163);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(260, 23);
            this.txtPassword.TabIndex = 30;
            this.txtPassword.Leave += new System.EventHandler(this.txtPassword_Leave);
            // 
            // txtUser
            // 
            this.txtUser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtUser.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.txtUser.Location = new System.Drawing.Point(161, 130);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(260, 23);
            this.txtUser.TabIndex = 29;
            this.txtUser.Leave += new System.EventHandler(this.txtUser_Leave);
            // 
            // txtDatabase
            // 
            this.txtDatabase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDatabase.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.txtDatabase.Location = new System.Drawing.Point(161, 96);
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new System.Drawing.Size(260, 23);
            this.txtDatabase.TabIndex = 28;
            this.txtDatabase.Leave += new System.EventHandler(this.txtDatabase_Leave);
            // 
            // txtDBServer
            // 
            this.txtDBServer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBServer.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.txtDBServer.Location = new System.Drawing.Point(161, 61);
            this.txtDBServer.Name = "txtDBServer";
            this.txtDBServer.Size = new System.Drawing.Size(260, 23);
            this.txtDBServer.TabIndex = 27;
            this.txtDBServer.Leave += new System.EventHandler(this.txtDBServer_Leave);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.lblPassword.Location = new System.Drawing.Point(24, 165);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(70, 16);
            this.lblPassword.TabIndex = 26;
            this.lblPassword.Text = "Password";
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.lblUser.Location = new System.Drawing.Point(24, 132);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(37, 16);
            this.lblUser.TabIndex = 25;
            this.lblUser.Text = "User";
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.lblDatabase.Location = new System.Drawing.Point(24, 102);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new System.Drawing.Size(70, 16);
            this.lblDatabase.TabIndex = 24;
            this.lblDatabase.Text = "Database";
            // 
            // radioOrcl
            // 
            this.radioOrcl.AutoSize = true;
            this.radioOrcl.Enabled = false;
            this.radioOrcl.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.radioOrcl.Location = new System.Drawing.Point(266, 28);
            this.radioOrcl.Name = "radioOrcl";
            this.radioOrcl.Size = new System.Drawing.Size(68, 20);
            this.radioOrcl.TabIndex = 23;
            this.radioOrcl.Text = "Oracle";
            this.radioOrcl.UseVisualStyleBackColor = true;
            // 
            // radioSQl
            // 
            this.radioSQl.AutoSize = true;
            this.radioSQl.Checked = true;
            this.radioSQl.Enabled = false;
            this.radioSQl.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.radioSQl.Location = new System.Drawing.Point(160, 28);
            this.radioSQl.Name = "radioSQl";
            this.radioSQl.Size = new System.Drawing.Size(94, 20);
            this.radioSQl.TabIndex = 22;
            this.radioSQl.TabStop = true;
            this.radioSQl.Text = "Sql Server";
            this.radioSQl.UseVisualStyleBackColor = true;
            // 
            // lblDBServer
            // 
            this.lblDBServer.AutoSize = true;
            this.lblDBServer.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.lblDBServer.Location = new System.Drawing.Point(24, 67);
            this.lblDBServer.Name = "lblDBServer";
            this.lblDBServer.Size = new System.Drawing.Size(118, 16);
            this.lblDBServer.TabIndex = 16;
            this.lblDBServer.Text = "Database Server";
            // 
            // lblDBType
            // 
            this.lblDBType.AutoSize = true;
            this.lblDBType.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.lblDBType.Location = new System.Drawing.Point(24, 29);
            this.lblDBType.Name = "lblDBType";
            this.lblDBType.Size = new System.Drawing.Size(107, 16);
            this.lblDBType.TabIndex = 15;
            this.lblDBType.Text = "Database Type";
            // 
            // btnNext
            // 
            this.btnNext.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.btnNext.Location = new System.Drawing.Point(273, 355);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(110, 26);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnNoDB
            // 
            this.btnNoDB.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.btnNoDB.Location = new System.Drawing.Point(437, 341);
            this.btnNoDB.Name = "btnNoDB";
            this.btnNoDB.Size = new System.Drawing.Size(69, 30);
            this.btnNoDB.TabIndex = 13;
            this.btnNoDB.Text = "Next without DB upgrade";
            this.btnNoDB.UseVisualStyleBackColor = true;
            this.btnNoDB.Visible = false;
            this.btnNoDB.Click += new System.EventHandler(this.btnNoDB_Click);
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.btnClose.Location = new System.Drawing.Point(396, 355);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 26);
            this.btnClose.TabIndex = 14;
            this.btnClose.Text = "Close(&C)";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // tabProduct
            // 
            this.tabProduct.Controls.Add(this.tabPageProduct);
            this.tabProduct.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.tabProduct.Location = new System.Drawing.Point(17, 71);
            this.tabProduct.Name = "tabProduct";
            this.tabProduct.SelectedIndex = 0;
            this.tabProduct.Size = new System.Drawing.Size(506, 264);
            this.tabProduct.TabIndex = 15;
            this.tabProduct.SelectedIndexChanged += new System.EventHandler(this.tabProduct_SelectedIndexChanged);
            // 
            // tabPageProduct
            // 
            this.tabPageProduct.Controls.Add(this.grpDBConn);
            this.tabPageProduct.Location = new System.Drawing.Point(4, 25);
            this.tabPageProduct.Name = "tabPageProduct";
            this.tabPageProduct.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageProduct.Size = new System.Drawing.Size(498, 235);
            this.tabPageProduct.TabIndex = 0;
            this.tabPageProduct.Text = "Product";
            this.tabPageProduct.UseVisualStyleBackColor = true;
            // 
            // chkSkipDB
            // 
            this.chkSkipDB.AutoSize = true;
            this.chkSkipDB.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.chkSkipDB.Location = new System.Drawing.Point(21, 36);
            this.chkSkipDB.Name = "chkSkipDB";
            this.chkSkipDB.Size = new System.Drawing.Size(180, 20);
            this.chkSkipDB.TabIndex = 12;
            this.chkSkipDB.Text = "Skip Database Upgrade";
            this.chkSkipDB.UseVisualStyleBackColor = true;
            this.chkSkipDB.CheckedChanged += new System.EventHandler(this.chkSkipDB_CheckedChanged);
            // 
            // FormStep1
            // 
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 395);
            this.Controls.Add(this.chkSkipDB);
            this.Controls.Add(this.tabProduct);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnNoDB);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblDBConn);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormStep1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Database and Configuration Upgrade";
            this.Activated += new System.EventHandler(this.FormStep1_Activated);
            this.Load += new System.EventHandler(this.FormStep1_Load);
            this.grpDBConn.ResumeLayout(false);
            this.grpDBConn.PerformLayout();
            this.tabProduct.ResumeLayout(false);
            this.tabPageProduct.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }

}
