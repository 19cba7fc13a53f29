using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using NLog;
using outlook2jira;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

// Each test starts the add-in in the Outlook stand-in, against a Jira stand-in of its own.
public class AddInTests
{
    private JiraServer jira;
    private string url;
    private Outlook.Explorer explorer;
    private Outlook.StorageItem settings;
    private Outlook.MailItem mail;

    public AddInTests()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The credentials and the project keys PRJ and OPS given here are the ones the tests log
        // in with and look up below.
        jira = new JiraServer(new Uri(url).Port, "anna:secret", "PRJ,OPS");
        // Loads the add-in's own assembly with mail.txt from the output folder as the only mail,
        // and runs the add-in's start.
        Outlook.Application application = Outlook.Host.Start(typeof(ThisAddIn).Assembly.Location, new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail.txt") });
        explorer = application.ActiveExplorer();
        settings = application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).GetStorage("outlook2jira.settings", Outlook.OlStorageIdentifierType.olIdentifyBySubject);
        set("jiraUrl", url);
        set("jiraUsername", "anna");
        set("jiraPassword", "secret");
    }

    /// <summary>
    /// The indexer gives null for a name nobody has added. So this only works for properties the
    /// add-in has already added during start; any other name throws NullReferenceException.
    /// </summary>
    private void set(string name, object value)
    {
        settings.UserProperties[name].Value = value;
    }

    private static T field<T>(object owner, string name)
    {
        // Reads a private instance field by name. A wrong name gives a null FieldInfo and a
        // NullReferenceException.
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private void selectMail()
    {
        // Setting the index raises SelectedIndexChanged, which fires SelectionChange for the
        // add-in. Selection is 1-based, so index 1 is item 0.
        field<ListBox>(explorer, "inbox").SelectedIndex = 0;
        mail = (Outlook.MailItem)explorer.Selection[1];
    }

    private void click(string caption)
    {
        // Searches the drop-down items of every top-level menu and clicks the first item with this
        // caption; none found throws InvalidOperationException.
        explorer.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).First(i => i.Text == caption).PerformClick();
    }

    // Runs action; each modal window it opens goes to handle, and each message box is closed and its text kept.
    private static List<string> run(Action action, Action<Form> handle = null)
    {
        List<string> texts = new List<string>();
        HashSet<Form> seen = new HashSet<Form>();
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && seen.Add(f)).ToList())
                {
                    // The message box is recognised by its form type name, and its text is read
                    // from the private field named here.
                    if (form.GetType().Name == "MessageBoxForm")
                        texts.Add(field<string>(form, "msgbox_text"));
                    if (handle == null || form.GetType().Name == "MessageBoxForm")
                        form.Close();
                    else
                        handle(form);
                }
            };
            // The timer must already be running before the action, because the action does not
            // return until its windows close.
            timer.Start();
            action();
        }
        return texts;
    }

    private ControlOptions showOptionsPage(out Form dialog)
    {
        // Building the dialog raises OptionsPagesAdd, which makes the add-in add its page. Show is
        // non-modal so the test keeps control. The page is taken from the first tab, so the cast
        // fails if another page comes first.
        dialog = explorer.OptionsDialog();
        dialog.Show();
        return (ControlOptions)dialog.Controls.OfType<TabControl>().Single().TabPages[0].Controls[0];
    }

    [Fact]
    public void StartAddsTheMenuAndTheOptionsPageAndFollowsTheSelection()
    {
        ToolStripMenuItem popup = explorer.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "Jira");
        Assert.Equal(new[] { "Create issue", "Add comment", "Credentials...", "Advanced...", "About" }, popup.DropDownItems.OfType<ToolStripItem>().Select(i => i.Text));
        Form dialog;
        Assert.NotNull(showOptionsPage(out dialog));
        // With nothing selected, Create issue shows no message box; after a selection it shows
        // exactly one.
        Assert.Empty(run(() => click("Create issue")));
        selectMail();
        Assert.Single(run(() => click("Create issue")));
    }

    [Fact]
    public void LicenceCheckRefusesBothDialogs()
    {
        ResourceManager resources = new ResourceManager("outlook2jira.Resources", typeof(ThisAddIn).Assembly);
        selectMail();
        // With a reachable Jira, both commands are refused with the same licenseInvalid text, one
        // box each.
        Assert.Equal(new[] { resources.GetString("licenseInvalid"), resources.GetString("licenseInvalid") }, run(() => { click("Create issue"); click("Add comment"); }));
        set("jiraUrl", "http://127.0.0.1:1");
        Assert.Equal(new[] { resources.GetString("licenseNotFound") }, run(() => click("Create issue")));
    }

    [Fact]
    public void CreateIssueStoresWhatTheDialogShows()
    {
        selectMail();
        set("projectMapping", "other.org=OPS\nexample.com=PRJ");
        set("useDefaultIssueType", true);
        set("defaultIssueType", "Task");
        set("headerInformation", true);
        set("assignToUser", true);
        set("displayConfirmation", true);
        set("displayEmbeddedBrowser", true);
        CreateIssueDialog dialog = new CreateIssueDialog(mail, settings);
        dialog.Show();
        Assert.Equal("PRJ - PRJ", field<ComboBox>(dialog, "comboBoxProject").Text);
        Assert.Equal("Task", field<ComboBox>(dialog, "comboBoxIssueType").Text);
        Assert.Equal(new[] { "Issue PRJ-1 created." }, run(() => field<Button>(dialog, "buttonOK").PerformClick()));
        Dictionary<string, string> issue = jira.Issues["PRJ-1"];
        Assert.Equal(new[] { "2", mail.Subject, "anna" }, new[] { issue["type"], issue["summary"], issue["assignee"] });
        Assert.StartsWith("From: anna@example.com", issue["description"]);
        Assert.EndsWith(mail.Body.Trim(), issue["description"].Replace("\r", "").Trim());
        // Because displayEmbeddedBrowser is set, a window titled with the new key must be open.
        Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "PRJ-1");
    }

    [Fact]
    public void AddCommentStoresTheMail()
    {
        selectMail();
        set("displayConfirmationComment", true);
        // Created directly through the client so that PRJ-1 exists before the comment is added.
        new JiraSoapClient(settings).createIssue("PRJ", "1", "Printer", "");
        AddCommentDialog dialog = new AddCommentDialog(mail, settings);
        dialog.Show();
        field<TextBox>(dialog, "textBoxIssueKey").Text = "PRJ-1";
        Assert.Equal(new[] { "Comment added to PRJ-1." }, run(() => field<Button>(dialog, "buttonOK").PerformClick()));
        Assert.Equal(mail.Body.Trim(), jira.Comments["PRJ-1"].Single().Replace("\r", "").Trim());
    }

    [Fact]
    public void DialogsRefuseEmptyFieldsAndShowJiraErrors()
    {
        selectMail();
        CreateIssueDialog create = new CreateIssueDialog(mail, settings);
        create.Show();
        // A summary of only whitespace counts as empty: one message box appears and nothing
        // reaches Jira.
        field<TextBox>(create, "textBoxSummary").Text = " ";
        Assert.Single(run(() => field<Button>(create, "buttonOK").PerformClick()));
        Assert.Empty(jira.Issues);
        AddCommentDialog comment = new AddCommentDialog(mail, settings);
        comment.Show();
        // An empty issue key is refused the same way, with a single box.
        Assert.Single(run(() => field<Button>(comment, "buttonOK").PerformClick()));
        field<TextBox>(comment, "textBoxIssueKey").Text = "PRJ-9";
        Assert.Equal(new[] { "Issue PRJ-9 does not exist." }, run(() => field<Button>(comment, "buttonOK").PerformClick()));
        set("jiraPassword", "wrong");
        // The constructor shows the error and then throws. Wrapping it in `run` lets the timer
        // close that box so the constructor can return and throw.
        Assert.Equal(new[] { "Invalid username or password." }, run(() => Assert.ThrowsAny<Exception>(() => new CreateIssueDialog(mail, settings))));
    }

    [Fact]
    public void CredentialsAreShownAndStored()
    {
        // `handle` runs on the open Credentials dialog. The URL entered with a trailing slash must
        // come back stored without it.
        run(() => click("Credentials..."), form =>
        {
            Assert.Equal("anna", field<TextBox>(form, "textBoxUsername").Text);
            field<TextBox>(form, "textBoxUsername").Text = "bob";
            field<TextBox>(form, "textBoxJiraUrl").Text = url + "/";
            field<Button>(form, "buttonOK").PerformClick();
        });
        Assert.Equal(new[] { url, "bob" }, new string[] { settings.UserProperties["jiraUrl"].Value, settings.UserProperties["jiraUsername"].Value });
    }

    [Fact]
    public void AdvancedSettingsAreShownAndStored()
    {
        set("projectMapping", "example.com=PRJ");
        // Checks that the Advanced dialog shows the stored mapping and that it stores both a text
        // field and a check box.
        run(() => click("Advanced..."), form =>
        {
            Assert.Equal("example.com=PRJ", field<TextBox>(form, "textBoxProjectMapping").Text);
            field<TextBox>(form, "textBoxDefaultIssueType").Text = "Bug";
            field<CheckBox>(form, "checkBoxAssignToUser").Checked = true;
            field<Button>(form, "buttonOK").PerformClick();
        });
        Assert.Equal("Bug", settings.UserProperties["defaultIssueType"].Value);
        Assert.True(settings.UserProperties["assignToUser"].Value);
    }

    [Fact]
    public void AboutShowsNameAndVersion()
    {
        string shown = null;
        // When a handler is given, `run` closes only message boxes, so the handler closes this
        // dialog itself.
        run(() => click("About"), form =>
        {
            shown = field<Label>(form, "labelName").Text + " " + field<Label>(form, "labelVersion").Text;
            form.Close();
        });
        Assert.Equal("outlook2jira Version " + typeof(ThisAddIn).Assembly.GetName().Version, shown);
    }

    [Fact]
    public void OptionsPageAppliesEveryUserEdit()
    {
        Form dialog;
        ControlOptions page = showOptionsPage(out dialog);
        Assert.Equal(url, field<TextBox>(page, "textBoxJiraUrl").Text);
        // A freshly shown page starts clean.
        Assert.False(page.IsDirty);
        field<CheckBox>(page, "checkBoxAssign").Checked = true;
        Assert.True(page.IsDirty);
        page.IsDirty = false;
        field<TextBox>(page, "textBoxJiraUrl").Text = url + "/";
        ((Button)dialog.AcceptButton).PerformClick();
        // Expects the URL with its trailing slash removed and the earlier check box edit both
        // saved.
        Assert.Equal(url + "|True", settings.UserProperties["jiraUrl"].Value + "|" + settings.UserProperties["assignToUser"].Value);
    }

    [Fact]
    public void TestConnectionTellsAWrongPasswordFromARightOne()
    {
        Form dialog;
        ControlOptions page = showOptionsPage(out dialog);
        field<TextBox>(page, "textBoxPassword").Text = "wrong";
        // Each click shows one message box. The two runs collect the failure text and then the
        // success text in order.
        List<string> texts = run(() => field<Button>(page, "button_testConnection").PerformClick());
        field<TextBox>(page, "textBoxPassword").Text = "secret";
        texts.AddRange(run(() => field<Button>(page, "button_testConnection").PerformClick()));
        Assert.Equal(new[] { "Connection to " + url + " failed: Invalid username or password.", "Connection to " + url + " succeeded." }, texts);
    }

    [Fact]
    public void ShowLogFileOpensTheLogWithNotepad()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // A shell script named notepad.exe writes its first argument into notepad.exe.txt beside
        // itself. Putting its folder first on PATH (with the Unix ':' separator) makes it the
        // program that gets started.
        File.WriteAllText(Path.Combine(dir, "notepad.exe"), "#!/bin/sh\necho \"$1\" > \"$0.txt\"\n");
        Process.Start("chmod", "+x " + Path.Combine(dir, "notepad.exe")).WaitForExit();
        Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        Form dialog;
        field<Button>(showOptionsPage(out dialog), "buttonShowLogfile").PerformClick();
        string shown = Path.Combine(dir, "notepad.exe.txt");
        // The process runs on its own, so the test waits up to 50 × 100 ms = 5 s for the file to
        // appear.
        for (int i = 0; i < 50 && !File.Exists(shown); i++)
            System.Threading.Thread.Sleep(100);
        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outlook2jira.log"), File.ReadAllText(shown).Trim());
    }

    [Fact]
    public void LoggingFollowsTheSettings()
    {
        // Logging starts switched off. The logging check box raises the threshold to Info, and the
        // debugging setting applied through the options page raises it to Debug.
        Assert.Equal(LogLevel.Off, LogManager.GlobalThreshold);
        run(() => click("Advanced..."), form =>
        {
            field<CheckBox>(form, "checkBoxLogging").Checked = true;
            field<Button>(form, "buttonOK").PerformClick();
        });
        Assert.Equal(LogLevel.Info, LogManager.GlobalThreshold);
        set("debugging", true);
        Form dialog;
        showOptionsPage(out dialog).Apply();
        Assert.Equal(LogLevel.Debug, LogManager.GlobalThreshold);
    }
}
