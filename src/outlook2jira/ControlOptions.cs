/*
 * Provides an Outlook options page for the connection, project-mapping and logging settings, which
 * are kept as user properties of the StorageItem passed to the constructor. On Load the page gets
 * its Outlook site by reflection, fills the controls from the stored properties and marks itself
 * clean. Every edit sets IsDirty, which calls OnStatusChange on the site whenever the flag flips.
 * Apply writes the values back, drops one trailing slash from the URL, saves the item, passes it
 * to ThisAddIn.setLogLevel and marks the page clean again.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace outlook2jira
{
    /// <summary>
    /// The page is handed to PropertyPages.Add as a COM object, so it must be COM-visible for its
    /// PropertyPage members to be called.
    /// </summary>
    [ComVisible(true)]
    public class ControlOptions : UserControl, Microsoft.Office.Interop.Outlook.PropertyPage
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private IContainer components;
        private TextBox textBoxJiraUrl;
        private TextBox textBoxUsername;
        private Label labelJiraUrl;
        private Label labelUsername;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private GroupBox groupBoxConnection;
        private Button button_testConnection;
        private GroupBox groupBoxConfiguration;
        private CheckBox checkBoxAssign;
        private CheckBox checkBoxHeaderInformation;
        private Label labelProjectMapping;
        private TextBox textBoxProjectMapping;
        private Label labelProjectMappingDescription;
        private GroupBox groupBoxLogging;
        private Button buttonShowLogfile;
        private CheckBox checkBoxLogging;
        private Label labeldralaNo;
        private Label labelVersion;

        /// <summary>
        /// Backing flag for IsDirty, set through that property so that each change can notify the
        /// site.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// Stays null until Load obtains it. While it is null, IsDirty still changes but notifies
        /// no one.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.PropertyPageSite site;
        /// <summary>
        /// The single source and target of every setting: read in the constructor and in Load,
        /// written and saved in Apply.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.StorageItem storageItem;
        private bool logging;

        public ControlOptions(Microsoft.Office.Interop.Outlook.StorageItem storageItem)
        {
            this.storageItem = storageItem;
            // Reads the stored logging flag before any control exists. Load reads the same
            // property again to set the checkbox.
            logging = this.storageItem.UserProperties["logging"].Value;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree and takes each control's text, size and position from the
        /// resources by name. It wires every input's change event to a handler that sets IsDirty,
        /// and suspends layout while the controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ControlOptions));
            textBoxJiraUrl = new TextBox();
            textBoxUsername = new TextBox();
            labelJiraUrl = new Label();
            labelUsername = new Label();
            labelPassword = new Label();
            textBoxPassword = new TextBox();
            groupBoxConnection = new GroupBox();
            button_testConnection = new Button();
            groupBoxConfiguration = new GroupBox();
            labelProjectMappingDescription = new Label();
            checkBoxAssign = new CheckBox();
            checkBoxHeaderInformation = new CheckBox();
            labelProjectMapping = new Label();
            textBoxProjectMapping = new TextBox();
            groupBoxLogging = new GroupBox();
            buttonShowLogfile = new Button();
            checkBoxLogging = new CheckBox();
            labeldralaNo = new Label();
            labelVersion = new Label();
            groupBoxConnection.SuspendLayout();
            groupBoxConfiguration.SuspendLayout();
            groupBoxLogging.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxJiraUrl
            // 
            resources.ApplyResources(textBoxJiraUrl, "textBoxJiraUrl");
            textBoxJiraUrl.Name = "textBoxJiraUrl";
            textBoxJiraUrl.TextChanged += new EventHandler(textBoxJiraUrl_TextChanged);
            // 
            // textBoxUsername
            // 
            resources.ApplyResources(textBoxUsername, "textBoxUsername");
            textBoxUsername.Name = "textBoxUsername";
            textBoxUsername.TextChanged += new EventHandler(textBoxUsername_TextChanged);
            // 
            // labelJiraUrl
            // 
            resources.ApplyResources(labelJiraUrl, "labelJiraUrl");
            labelJiraUrl.Name = "labelJiraUrl";
            // 
            // labelUsername
            // 
            resources.ApplyResources(labelUsername, "labelUsername");
            labelUsername.Name = "labelUsername";
            // 
            // labelPassword
            // 
            resources.ApplyResources(labelPassword, "labelPassword");
            labelPassword.Name = "labelPassword";
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(textBoxPassword, "textBoxPassword");
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.UseSystemPasswordChar = true;
            textBoxPassword.TextChanged += new EventHandler(textBoxPassword_TextChanged);
            // 
            // groupBoxConnection
            // 
            groupBoxConnection.Controls.Add(button_testConnection);
            groupBoxConnection.Controls.Add(textBoxPassword);
            groupBoxConnection.Controls.Add(labelJiraUrl);
            groupBoxConnection.Controls.Add(labelPassword);
            groupBoxConnection.Controls.Add(textBoxJiraUrl);
            groupBoxConnection.Controls.Add(textBoxUsername);
            groupBoxConnection.Controls.Add(labelUsername);
            resources.ApplyResources(groupBoxConnection, "groupBoxConnection");
            groupBoxConnection.Name = "groupBoxConnection";
            groupBoxConnection.TabStop = false;
            // 
            // button_testConnection
            // 
            resources.ApplyResources(button_testConnection, "button_testConnection");
            button_testConnection.Name = "button_testConnection";
            button_testConnection.UseVisualStyleBackColor = true;
            button_testConnection.Click += new EventHandler(button_testConnection_Click);
            // 
            // groupBoxConfiguration
            // 
            groupBoxConfiguration.Controls.Add(labelProjectMappingDescription);
            groupBoxConfiguration.Controls.Add(checkBoxAssign);
            groupBoxConfiguration.Controls.Add(checkBoxHeaderInformation);
            groupBoxConfiguration.Controls.Add(labelProjectMapping);
            groupBoxConfiguration.Controls.Add(textBoxProjectMapping);
            resources.ApplyResources(groupBoxConfiguration, "groupBoxConfiguration");
            groupBoxConfiguration.Name = "groupBoxConfiguration";
            groupBoxConfiguration.TabStop = false;
            // 
            // labelProjectMappingDescription
            // 
            resources.ApplyResources(labelProjectMappingDescription, "labelProjectMappingDescription");
            labelProjectMappingDescription.Name = "labelProjectMappingDescription";
            // 
            // checkBoxAssign
            // 
            resources.ApplyResources(checkBoxAssign, "checkBoxAssign");
            checkBoxAssign.Name = "checkBoxAssign";
            checkBoxAssign.UseVisualStyleBackColor = true;
            checkBoxAssign.CheckedChanged += new EventHandler(checkBoxAssign_CheckedChanged);
            // 
            // checkBoxHeaderInformation
            // 
            resources.ApplyResources(checkBoxHeaderInformation, "checkBoxHeaderInformation");
            checkBoxHeaderInformation.Name = "checkBoxHeaderInformation";
            checkBoxHeaderInformation.UseVisualStyleBackColor = true;
            checkBoxHeaderInformation.CheckedChanged += new EventHandler(checkBoxHeaderInformation_CheckedChanged);
            // 
            // labelProjectMapping
            // 
            resources.ApplyResources(labelProjectMapping, "labelProjectMapping");
            labelProjectMapping.Name = "labelProjectMapping";
            // 
            // textBoxProjectMapping
            // 
            textBoxProjectMapping.AcceptsReturn = true;
            resources.ApplyResources(textBoxProjectMapping, "textBoxProjectMapping");
            textBoxProjectMapping.Name = "textBoxProjectMapping";
            textBoxProjectMapping.TextChanged += new EventHandler(textBoxProjectMapping_TextChanged);
            // 
            // groupBoxLogging
            // 
            groupBoxLogging.Controls.Add(buttonShowLogfile);
            groupBoxLogging.Controls.Add(checkBoxLogging);
            resources.ApplyResources(groupBoxLogging, "groupBoxLogging");
            groupBoxLogging.Name = "groupBoxLogging";
            groupBoxLogging.TabStop = false;
            // 
            // buttonShowLogfile
            // 
            resources.ApplyResources(buttonShowLogfile, "buttonShowLogfile");
            buttonShowLogfile.Name = "buttonShowLogfile";
            buttonShowLogfile.UseVisualStyleBackColor = true;
            buttonShowLogfile.Click += new EventHandler(buttonShowLogfile_Click);
            // 
            // checkBoxLogging
            // 
            resources.ApplyResources(checkBoxLogging, "checkBoxLogging");
            checkBoxLogging.Name = "checkBoxLogging";
            checkBoxLogging.UseVisualStyleBackColor = true;
            checkBoxLogging.CheckedChanged += new EventHandler(checkBoxLogging_CheckedChanged);
            // 
            // labeldralaNo
            // 
            resources.ApplyResources(labeldralaNo, "labeldralaNo");
            labeldralaNo.Name = "labeldralaNo";
            // 
            // labelVersion
            // 
            resources.ApplyResources(labelVersion, "labelVersion");
            labelVersion.Name = "labelVersion";
            // 
            // ControlOptions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(labelVersion);
            this.Controls.Add(labeldralaNo);
            this.Controls.Add(groupBoxLogging);
            this.Controls.Add(groupBoxConfiguration);
            this.Controls.Add(groupBoxConnection);
            this.Name = "ControlOptions";
            this.Load += new EventHandler(ControlOptions_Load);
            groupBoxConnection.ResumeLayout(false);
            groupBoxConnection.PerformLayout();
            groupBoxConfiguration.ResumeLayout(false);
            groupBoxConfiguration.PerformLayout();
            groupBoxLogging.ResumeLayout(false);
            groupBoxLogging.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The site is fetched before the values are loaded, so the assignments below can flip
        /// IsDirty to true once and then back to false. Each of these flips calls OnStatusChange.
        /// </summary>
        private void ControlOptions_Load(object sender, EventArgs e)
        {
            // Obtain the property page site through the internal IOleObject interface.
            Type userControlType = typeof(UserControl);
            // IOleObject is internal to Windows Forms, so it is reached by reflection; a framework
            // without this nested type (Mono) leaves the site null.
            Type oleObjectType = userControlType.Assembly.GetType("System.Windows.Forms.UnsafeNativeMethods+IOleObject");
            MethodInfo getClientSite = oleObjectType == null ? null : oleObjectType.GetMethod("GetClientSite");
            if (getClientSite != null)
            {
                // The `as` cast leaves site null if the client site does not implement
                // PropertyPageSite.
                site = getClientSite.Invoke(this, null) as Microsoft.Office.Interop.Outlook.PropertyPageSite;
            }

            labelVersion.Text = "build " + AssemblyVersion;

            // Setting the values here raises TextChanged and CheckedChanged, so the page is marked
            // clean once they are loaded.
            textBoxJiraUrl.Text = storageItem.UserProperties["jiraUrl"].Value;
            textBoxUsername.Text = storageItem.UserProperties["jiraUsername"].Value;
            textBoxPassword.Text = storageItem.UserProperties["jiraPassword"].Value;
            textBoxProjectMapping.Text = storageItem.UserProperties["projectMapping"].Value;
            // Apply stores these three as booleans, which matches the Checked values they are read
            // into here.
            checkBoxHeaderInformation.Checked = storageItem.UserProperties["headerInformation"].Value;
            checkBoxAssign.Checked = storageItem.UserProperties["assignToUser"].Value;
            checkBoxLogging.Checked = storageItem.UserProperties["logging"].Value;
            IsDirty = false;
        }

        /// <summary>
        /// Implements PropertyPage.Apply. Every control value goes to the user property with the
        /// same key that Load reads from.
        /// </summary>
        public void Apply()
        {
            string jiraUrl = textBoxJiraUrl.Text;
            // Only one trailing slash is removed, so "a/" becomes "a" and "a//" becomes "a/".
            if (jiraUrl != "" && jiraUrl.EndsWith("/"))
            {
                jiraUrl = jiraUrl.Remove(jiraUrl.Length - 1, 1);
            }
            storageItem.UserProperties["jiraUrl"].Value = jiraUrl;
            storageItem.UserProperties["jiraUsername"].Value = textBoxUsername.Text;
            storageItem.UserProperties["jiraPassword"].Value = textBoxPassword.Text;
            storageItem.UserProperties["projectMapping"].Value = textBoxProjectMapping.Text;
            storageItem.UserProperties["headerInformation"].Value = checkBoxHeaderInformation.Checked;
            storageItem.UserProperties["assignToUser"].Value = checkBoxAssign.Checked;
            storageItem.UserProperties["logging"].Value = checkBoxLogging.Checked;
            logging = checkBoxLogging.Checked;
            // The item is saved before it is passed to setLogLevel, so the new logging value is
            // already persisted.
            storageItem.Save();
            ThisAddIn.setLogLevel(storageItem);
            // Clearing the flag last tells the site that no changes are pending.
            IsDirty = false;
        }

        /// <summary>
        /// Browsable(false) hides the property from the designer grid. The setter notifies the site
        /// only on a real change, so repeated edits on a page that is already dirty cause no
        /// further calls.
        /// </summary>
        [Browsable(false)]
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    if (site != null)
                    {
                        site.OnStatusChange();
                    }
                }
            }
        }

        /// <summary>
        /// The explicit implementation gives COM a read-only Dirty property that returns the same
        /// flag as IsDirty.
        /// </summary>
        bool Microsoft.Office.Interop.Outlook.PropertyPage.Dirty
        {
            get
            {
                return IsDirty;
            }
        }

        /// <summary>
        /// Leaves HelpFile and HelpContext as they were passed, so the page supplies no help
        /// information.
        /// </summary>
        public void GetPageInfo(ref string HelpFile, ref int HelpContext)
        {
        }

        /// <summary>
        /// TextChanged follows every edit, typed, pasted or deleted, so each marks the page dirty.
        /// </summary>
        private void textBoxJiraUrl_TextChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        private void textBoxUsername_TextChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        private void textBoxProjectMapping_TextChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Builds a client from the unsaved text box values rather than the stored ones. The
        /// instance is discarded at once, so whatever the button does happens inside the
        /// JiraSoapClient constructor.
        /// </summary>
        private void button_testConnection_Click(object sender, EventArgs e)
        {
            new JiraSoapClient(storageItem, textBoxJiraUrl.Text, textBoxUsername.Text, textBoxPassword.Text);
        }

        private void checkBoxHeaderInformation_CheckedChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        private void checkBoxAssign_CheckedChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// CheckedChanged follows a toggle by mouse or by Space, so each marks the page dirty.
        /// </summary>
        private void checkBoxLogging_CheckedChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Nothing happens when no file target named "logfile" is configured.
        /// </summary>
        private void buttonShowLogfile_Click(object sender, EventArgs e)
        {
            string logFile = getLogFile();
            if (logFile != null)
            {
                System.Diagnostics.Process.Start("notepad.exe", logFile);
            }
        }

        private string getLogFile()
        {
            string fileName = null;
            LoggingConfiguration config = LogManager.Configuration;
            if (config != null)
            {
                FileTarget target = config.FindTargetByName("logfile") as FileTarget;
                if (target != null)
                {
                    // FileName is an NLog layout that may contain renderers such as ${basedir}.
                    // Evaluating its text without a log event turns it into a concrete path.
                    fileName = SimpleLayout.Evaluate(target.FileName.ToString());
                }
            }
            return fileName;
        }

        private string AssemblyVersion
        {
            get
            {
                // This is the version of the assembly that contains this control.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
