/*
 * Edits the add-in's advanced settings, which are kept as user properties of one storage item. The
 * constructor copies them into the controls, and OK writes them back, saves the item and applies
 * the log level.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace outlook2jira
{
    /// <summary>
    /// Edits the settings beside the credentials; each check box's Tag names the setting it shows.
    /// </summary>
    public class ConfigAdvanced : Form
    {
        private Outlook.StorageItem storageItem;
        private Label labelProjectMapping;
        private TextBox textBoxProjectMapping;
        private CheckBox checkBoxHeaderInformation;
        private CheckBox checkBoxDisplayConfirmation;
        private CheckBox checkBoxDisplayConfirmationComment;
        private CheckBox checkBoxDisplayEmbeddedBrowser;
        private CheckBox checkBoxAssignToUser;
        private CheckBox checkBoxUseDefaultIssueType;
        private TextBox textBoxDefaultIssueType;
        private CheckBox checkBoxLogging;
        private CheckBox checkBoxDebugging;
        private Button buttonOK;
        private Button buttonCancel;

        public ConfigAdvanced(Outlook.StorageItem storageItem)
        {
            this.storageItem = storageItem;
            InitializeComponent();
            textBoxProjectMapping.Text = storageItem.UserProperties["projectMapping"].Value;
            textBoxDefaultIssueType.Text = storageItem.UserProperties["defaultIssueType"].Value;
            // OfType only finds direct children, so each check box must sit on the form itself.
            // Its Tag must be the property name, because the same string is used both here and
            // when saving.
            foreach (CheckBox checkBox in Controls.OfType<CheckBox>())
            {
                checkBox.Checked = storageItem.UserProperties[(string)checkBox.Tag].Value;
            }
        }

        private void InitializeComponent()
        {
            labelProjectMapping = new Label { Text = "Project mapping, one line each: address-or-domain=PROJECTKEY", Location = new Point(12, 12), AutoSize = true };
            textBoxProjectMapping = new TextBox { Location = new Point(12, 32), Size = new Size(400, 80), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
            checkBoxHeaderInformation = new CheckBox { Text = "Start the text with the mail's header lines", Tag = "headerInformation", Location = new Point(12, 120), AutoSize = true };
            checkBoxDisplayConfirmation = new CheckBox { Text = "Confirm a created issue", Tag = "displayConfirmation", Location = new Point(12, 144), AutoSize = true };
            checkBoxDisplayConfirmationComment = new CheckBox { Text = "Confirm an added comment", Tag = "displayConfirmationComment", Location = new Point(12, 168), AutoSize = true };
            checkBoxDisplayEmbeddedBrowser = new CheckBox { Text = "Show a created issue in a browser", Tag = "displayEmbeddedBrowser", Location = new Point(12, 192), AutoSize = true };
            checkBoxAssignToUser = new CheckBox { Text = "Assign new issues to me", Tag = "assignToUser", Location = new Point(12, 216), AutoSize = true };
            checkBoxUseDefaultIssueType = new CheckBox { Text = "Default issue type:", Tag = "useDefaultIssueType", Location = new Point(12, 240), AutoSize = true };
            textBoxDefaultIssueType = new TextBox { Location = new Point(200, 238), Size = new Size(212, 20) };
            checkBoxLogging = new CheckBox { Text = "Logging", Tag = "logging", Location = new Point(12, 264), AutoSize = true };
            checkBoxDebugging = new CheckBox { Text = "Debugging", Tag = "debugging", Location = new Point(12, 288), AutoSize = true };
            buttonOK = new Button { Text = "OK", Location = new Point(256, 320), DialogResult = DialogResult.OK };
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel = new Button { Text = "Cancel", Location = new Point(337, 320), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { labelProjectMapping, textBoxProjectMapping, checkBoxHeaderInformation, checkBoxDisplayConfirmation, checkBoxDisplayConfirmationComment, checkBoxDisplayEmbeddedBrowser, checkBoxAssignToUser, checkBoxUseDefaultIssueType, textBoxDefaultIssueType, checkBoxLogging, checkBoxDebugging, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(424, 355);
            Text = "Advanced settings";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // This runs before the form closes through OK's DialogResult. Cancel skips it, so the
            // item keeps its old values.
            storageItem.UserProperties["projectMapping"].Value = textBoxProjectMapping.Text;
            storageItem.UserProperties["defaultIssueType"].Value = textBoxDefaultIssueType.Text;
            foreach (CheckBox checkBox in Controls.OfType<CheckBox>())
            {
                storageItem.UserProperties[(string)checkBox.Tag].Value = checkBox.Checked;
            }
            storageItem.Save();
            // This is called after Save, so the logging and debugging choices just stored are
            // applied.
            ThisAddIn.setLogLevel(storageItem);
        }
    }
}
