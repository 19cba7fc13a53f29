using System;
using System.Windows.Forms;
using NLog;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace outlook2jira
{
    /// <summary>
    /// Logs in to Jira's SOAP service and makes the calls of the create issue and add comment dialogs.
    /// </summary>
    public class JiraSoapClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private JiraSoapServiceService service = new JiraSoapServiceService();
        private Outlook.StorageItem storageItem;
        private string token;

        /// <summary>
        /// Logs in with the stored settings; Jira's error is shown, then thrown.
        /// </summary>
        public JiraSoapClient(Outlook.StorageItem storageItem)
        {
            this.storageItem = storageItem;
            try
            {
                login(storageItem.UserProperties["jiraUrl"].Value, storageItem.UserProperties["jiraUsername"].Value, storageItem.UserProperties["jiraPassword"].Value);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Jira", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Tests a connection: logs in with the given values and tells the user whether it worked.
        /// </summary>
        public JiraSoapClient(Outlook.StorageItem storageItem, string url, string username, string password)
        {
            this.storageItem = storageItem;
            try
            {
                login(url, username, password);
                MessageBox.Show("Connection to " + url + " succeeded.", "Test connection", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show("Connection to " + url + " failed: " + e.Message, "Test connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void login(string url, string username, string password)
        {
            service.Url = url.TrimEnd('/') + "/rpc/soap/jirasoapservice-v2";
            logger.Info("Logging in to " + service.Url + " as " + username);
            token = service.login(username, password);
        }

        public RemoteProject[] getProjects()
        {
            return service.getProjectsNoSchemes(token);
        }

        public RemoteIssueType[] getIssueTypes()
        {
            return service.getIssueTypes(token);
        }

        /// <summary>
        /// Creates the issue, assigned to the user when assignToUser is set, and returns its key.
        /// </summary>
        public string createIssue(string project, string type, string summary, string description)
        {
            RemoteIssue issue = new RemoteIssue { project = project, type = type, summary = summary, description = description };
            if (storageItem.UserProperties["assignToUser"].Value)
            {
                issue.assignee = storageItem.UserProperties["jiraUsername"].Value;
            }
            string key = service.createIssue(token, issue).key;
            logger.Info("Created issue " + key);
            return key;
        }

        public void addComment(string issueKey, string body)
        {
            service.addComment(token, issueKey, new RemoteComment { body = body });
            logger.Info("Added a comment to " + issueKey);
        }
    }
}
