/*
 * Lets the user post a mail's text as a comment on a Jira issue named by its key. The constructor
 * logs in and fills the text box, and the Add handler sends the comment and closes the dialog on
 * success.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace outlook2jira
{
    public class AddCommentDialog : Form
    {
        private Outlook.StorageItem storageItem;
        private JiraSoapClient client;
        private Label labelIssueKey;
        private TextBox textBoxIssueKey;
        private TextBox textBoxComment;
        private Button buttonOK;
        private Button buttonCancel;

        public AddCommentDialog(Outlook.MailItem mail, Outlook.StorageItem storageItem)
        {
            this.storageItem = storageItem;
            InitializeComponent();
            // The login happens here, so a failed login throws out of the constructor and the
            // dialog is never shown.
            client = new JiraSoapClient(storageItem);
            textBoxComment.Text = ThisAddIn.getMailText(mail, storageItem);
        }

        private void InitializeComponent()
        {
            labelIssueKey = new Label { Text = "Issue key:", Location = new Point(12, 15), AutoSize = true };
            textBoxIssueKey = new TextBox { Location = new Point(90, 12), Size = new Size(150, 20) };
            textBoxComment = new TextBox { Location = new Point(12, 41), Size = new Size(520, 260), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
            buttonOK = new Button { Text = "Add", Location = new Point(376, 311) };
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel = new Button { Text = "Cancel", Location = new Point(457, 311), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { labelIssueKey, textBoxIssueKey, textBoxComment, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(544, 346);
            Text = "Add comment to Jira issue";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string key = textBoxIssueKey.Text.Trim();
            if (key == "")
            {
                MessageBox.Show("Enter the key of the issue.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                client.addComment(key, textBoxComment.Text);
                // Add has no DialogResult of its own, so only this line closes the dialog. A blank
                // key or a failed call leaves the dialog open for another try.
                DialogResult = DialogResult.OK;
                if (storageItem.UserProperties["displayConfirmationComment"].Value)
                {
                    MessageBox.Show("Comment added to " + key + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
