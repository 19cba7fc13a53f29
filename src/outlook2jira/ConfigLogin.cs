/*
 * Edits the Jira URL, user name and password stored as user properties of the storage item. OK
 * writes them back and saves the item, and Cancel leaves them unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace outlook2jira
{
    public class ConfigLogin : Form
    {
        private Outlook.StorageItem storageItem;
        private Label labelJiraUrl;
        private Label labelUsername;
        private Label labelPassword;
        private TextBox textBoxJiraUrl;
        private TextBox textBoxUsername;
        private TextBox textBoxPassword;
        private Button buttonOK;
        private Button buttonCancel;

        public ConfigLogin(Outlook.StorageItem storageItem)
        {
            this.storageItem = storageItem;
            InitializeComponent();
            textBoxJiraUrl.Text = storageItem.UserProperties["jiraUrl"].Value;
            textBoxUsername.Text = storageItem.UserProperties["jiraUsername"].Value;
            textBoxPassword.Text = storageItem.UserProperties["jiraPassword"].Value;
        }

        private void InitializeComponent()
        {
            labelJiraUrl = new Label { Text = "Jira URL:", Location = new Point(12, 15), AutoSize = true };
            labelUsername = new Label { Text = "Username:", Location = new Point(12, 41), AutoSize = true };
            labelPassword = new Label { Text = "Password:", Location = new Point(12, 67), AutoSize = true };
            textBoxJiraUrl = new TextBox { Location = new Point(90, 12), Size = new Size(280, 20) };
            textBoxUsername = new TextBox { Location = new Point(90, 38), Size = new Size(280, 20) };
            textBoxPassword = new TextBox { Location = new Point(90, 64), Size = new Size(280, 20), UseSystemPasswordChar = true };
            buttonOK = new Button { Text = "OK", Location = new Point(214, 100), DialogResult = DialogResult.OK };
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel = new Button { Text = "Cancel", Location = new Point(295, 100), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { labelJiraUrl, labelUsername, labelPassword, textBoxJiraUrl, textBoxUsername, textBoxPassword, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(384, 135);
            Text = "Jira credentials";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            storageItem.UserProperties["jiraUrl"].Value = textBoxJiraUrl.Text.TrimEnd('/');
            storageItem.UserProperties["jiraUsername"].Value = textBoxUsername.Text;
            // The password is stored as typed, with no check, so a wrong one only shows up at the
            // next login with these settings.
            storageItem.UserProperties["jiraPassword"].Value = textBoxPassword.Text;
            storageItem.Save();
        }
    }
}
