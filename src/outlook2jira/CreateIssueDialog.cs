/*
 * Builds a Jira issue from a mail. The constructor logs in, loads the projects and issue types
 * into two lists, preselects a project mapped from the sender and, if set, a default type, then
 * copies the subject and the mail text. Create checks the input, creates the issue by project key
 * and type id, and can then confirm it and open it in a browser window. Each combo box lists its
 * loaded array in the same order, so a selected index is also an index into projects or
 * issueTypes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace outlook2jira
{
    public class CreateIssueDialog : Form
    {
        private Outlook.StorageItem storageItem;
        private JiraSoapClient client;
        private RemoteProject[] projects;
        private RemoteIssueType[] issueTypes;
        private Label labelProject;
        private ComboBox comboBoxProject;
        private Label labelIssueType;
        private ComboBox comboBoxIssueType;
        private Label labelSummary;
        private TextBox textBoxSummary;
        private TextBox textBoxDescription;
        private Button buttonOK;
        private Button buttonCancel;

        public CreateIssueDialog(Outlook.MailItem mail, Outlook.StorageItem storageItem)
        {
            this.storageItem = storageItem;
            InitializeComponent();
            client = new JiraSoapClient(storageItem);
            projects = client.getProjects();
            issueTypes = client.getIssueTypes();
            // A null sender becomes the empty string, so the lowercasing in getMappedProject still
            // works and no mapping line matches.
            string project = getMappedProject(storageItem.UserProperties["projectMapping"].Value, mail.SenderEmailAddress ?? "");
            foreach (RemoteProject remoteProject in projects)
            {
                comboBoxProject.Items.Add(remoteProject.key + " - " + remoteProject.name);
            }
            // FindIndex gives -1 when no project has the mapped key or the mapping gave null, and
            // -1 leaves no project selected.
            comboBoxProject.SelectedIndex = Array.FindIndex(projects, p => p.key == project);
            foreach (RemoteIssueType issueType in issueTypes)
            {
                comboBoxIssueType.Items.Add(issueType.name);
            }
            if (storageItem.UserProperties["useDefaultIssueType"].Value)
            {
                string defaultIssueType = storageItem.UserProperties["defaultIssueType"].Value;
                // A default name that no issue type has gives -1, so the user must choose a type.
                comboBoxIssueType.SelectedIndex = Array.FindIndex(issueTypes, t => t.name == defaultIssueType);
            }
            textBoxSummary.Text = mail.Subject;
            textBoxDescription.Text = ThisAddIn.getMailText(mail, storageItem);
        }

        private void InitializeComponent()
        {
            labelProject = new Label { Text = "Project:", Location = new Point(12, 15), AutoSize = true };
            comboBoxProject = new ComboBox { Location = new Point(90, 12), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            labelIssueType = new Label { Text = "Issue type:", Location = new Point(300, 15), AutoSize = true };
            comboBoxIssueType = new ComboBox { Location = new Point(380, 12), Size = new Size(152, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            labelSummary = new Label { Text = "Summary:", Location = new Point(12, 44), AutoSize = true };
            textBoxSummary = new TextBox { Location = new Point(90, 41), Size = new Size(442, 20) };
            textBoxDescription = new TextBox { Location = new Point(12, 70), Size = new Size(520, 260), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
            buttonOK = new Button { Text = "Create", Location = new Point(376, 340) };
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel = new Button { Text = "Cancel", Location = new Point(457, 340), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { labelProject, comboBoxProject, labelIssueType, comboBoxIssueType, labelSummary, textBoxSummary, textBoxDescription, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(544, 375);
            Text = "Create Jira issue";
        }

        /// <summary>
        /// The project of the first mapping line, address-or-domain=PROJECTKEY, that matches the sender.
        /// </summary>
        private static string getMappedProject(string projectMapping, string sender)
        {
            foreach (string line in projectMapping.ToLower().Split('\n'))
            {
                string[] pair = line.Trim().Split('=');
                if (pair.Length == 2 && (sender.ToLower() == pair[0] || sender.ToLower().EndsWith("@" + pair[0])))
                {
                    return pair[1].ToUpper();
                }
            }
            return null;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Create has no DialogResult, so returning here keeps the dialog open with what was
            // typed.
            if (textBoxSummary.Text.Trim() == "" || comboBoxProject.SelectedIndex < 0 || comboBoxIssueType.SelectedIndex < 0)
            {
                MessageBox.Show("Enter a summary and choose a project and an issue type.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                string key = client.createIssue(projects[comboBoxProject.SelectedIndex].key, issueTypes[comboBoxIssueType.SelectedIndex].id, textBoxSummary.Text, textBoxDescription.Text);
                DialogResult = DialogResult.OK;
                if (storageItem.UserProperties["displayConfirmation"].Value)
                {
                    MessageBox.Show("Issue " + key + " created.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                if (storageItem.UserProperties["displayEmbeddedBrowser"].Value)
                {
                    showIssue(key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void showIssue(string key)
        {
            Form browserForm = new Form { Text = key, Size = new Size(900, 700) };
            WebBrowser webBrowser = new WebBrowser { Dock = DockStyle.Fill };
            browserForm.Controls.Add(webBrowser);
            webBrowser.Navigate(storageItem.UserProperties["jiraUrl"].Value + "/browse/" + key);
            browserForm.Show();
        }
    }
}
