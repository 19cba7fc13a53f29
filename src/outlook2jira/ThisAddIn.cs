/*
 * Builds a Jira popup on the active Outlook explorer's menu bar at startup and opens issue and
 * comment dialogs for the mail selected in that explorer. All settings live in one StorageItem in
 * the default Inbox, loaded once at startup and handed to the options page, the configuration
 * dialogs and the mail dialogs. Startup must load that item before setting the log level and
 * building the menu, because both read it. Before either mail dialog opens, checkLicense asks the
 * server at the jiraUrl setting for a license code, unless isLicenseCheck is false.
 */
using System;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;
using NLog;
using System.Net;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Drawing;

namespace outlook2jira
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Static so that the static helpers share it with instances; its output depends on the
        /// global threshold that setLogLevel sets.
        /// </summary>
        private static Logger logger;
        private string menuTag = "outlook2jira";
        /// <summary>
        /// The single settings record: the options page, ConfigLogin, ConfigAdvanced and both mail
        /// dialogs all get this same object.
        /// </summary>
        private Outlook.StorageItem storageItem;
        /// <summary>
        /// Set by Explorer_SelectionChange; null when nothing is selected or the first selected
        /// item is not a MailItem, and the dialog handlers then do nothing.
        /// </summary>
        private Outlook.MailItem mail;
        /// <summary>
        /// When false, checkLicense returns true without contacting the server.
        /// </summary>
        private bool isLicenseCheck = true;
        private ResourceManager resMan = new ResourceManager("outlook2jira.Resources", Assembly.GetExecutingAssembly());

        static ThisAddIn()
        {
            logger = LogManager.GetCurrentClassLogger();
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Must come first: setLogLevel and every later handler read properties from this item.
            storageItem = StoreItemData();
            setLogLevel(storageItem);
            // Deletes any popup already carrying menuTag, so the Add below leaves exactly one Jira
            // menu.
            RemoveMenubar();
            Office.CommandBarPopup menuPopup = (Office.CommandBarPopup)this.Application.ActiveExplorer().CommandBars.ActiveMenuBar.Controls.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            menuPopup.Caption = "Jira";
            menuPopup.Tag = menuTag;
            addButton(menuPopup, "Create issue", openCreateIssueDialog);
            addButton(menuPopup, "Add comment", openAddCommentDialog);
            addButton(menuPopup, "Credentials...", buttonCredentials_Click);
            addButton(menuPopup, "Advanced...", buttonAdvanced_Click);
            addButton(menuPopup, "About", buttonAbout_Click);
            this.Application.OptionsPagesAdd += new Outlook.ApplicationEvents_11_OptionsPagesAddEventHandler(Application_OptionsPagesAdd);
            // Subscribes on the explorer active at startup, so mail tracks selection in that
            // window only.
            this.Application.ActiveExplorer().SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(Explorer_SelectionChange);
        }

        private void addButton(Office.CommandBarPopup menuPopup, string caption, Office._CommandBarButtonEvents_ClickEventHandler handler)
        {
            Office.CommandBarButton button = (Office.CommandBarButton)menuPopup.Controls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            button.Caption = caption;
            button.Click += handler;
        }

        private void Application_OptionsPagesAdd(Outlook.PropertyPages Pages)
        {
            Pages.Add(new ControlOptions(storageItem), "Jira");
        }

        private void Explorer_SelectionChange()
        {
            Outlook.Selection selection = this.Application.ActiveExplorer().Selection;
            // Outlook collections are 1-based, so index 1 is the first selected item; a meeting
            // request, for example, fails the as cast and yields null.
            mail = selection.Count > 0 ? selection[1] as Outlook.MailItem : null;
        }

        // Logging off logs nothing; debugging adds the Debug level.
        internal static void setLogLevel(Outlook.StorageItem item)
        {
            // Worked example: logging true and debugging false gives Info; logging false gives Off
            // whatever debugging holds.
            LogManager.GlobalThreshold = !item.UserProperties["logging"].Value ? LogLevel.Off : item.UserProperties["debugging"].Value ? LogLevel.Debug : LogLevel.Info;
        }

        // The text of an issue or comment: the mail's body, after its header lines when headerInformation is on.
        internal static string getMailText(Outlook.MailItem mail, Outlook.StorageItem item)
        {
            if (!item.UserProperties["headerInformation"].Value)
                return mail.Body;
            // Example result: "From: a@b\r\nSent: ...\r\nTo: ...\r\nSubject: Hi\r\n\r\n" followed
            // by the body.
            return "From: " + mail.SenderEmailAddress + "\r\nSent: " + mail.SentOn + "\r\nTo: " + mail.To + "\r\nSubject: " + mail.Subject + "\r\n\r\n" + mail.Body;
        }

        private void RemoveMenubar()
        {
           try
            {
                // FindControl searches visible controls recursively by Tag and returns null when
                // no popup matches.
                Office.CommandBarPopup menuPopup = (Office.CommandBarPopup)this.Application.ActiveExplorer().CommandBars.ActiveMenuBar.FindControl(Office.MsoControlType.msoControlPopup, Type.Missing, menuTag, true, true);
           
                if (menuPopup != null)
                {
                    menuPopup.Delete(true);
                }
           }
           catch(Exception e) 
           {
                // Any failure here is only shown to the user, and startup still goes on to add the
                // new menu.
                System.Windows.Forms.MessageBox.Show(e.Message);
           }
        }
        private void buttonCredentials_Click(Office.CommandBarButton ctrl, ref bool cancel)
        {
            ConfigLogin cl = new ConfigLogin(storageItem);
            cl.ShowDialog();
        }

        private void buttonAdvanced_Click(Office.CommandBarButton ctrl, ref bool cancel)
        {
            ConfigAdvanced ca = new ConfigAdvanced(storageItem);
            ca.ShowDialog();
        }

        private void buttonAbout_Click(Office.CommandBarButton ctrl, ref bool cancel)
        {
            AboutO2J ao = new AboutO2J();
            ao.ShowDialog();
        }

        private Outlook.StorageItem StoreItemData()
        {
            Outlook.Folder folder = (Outlook.Folder)Application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);

            // Looked up by subject, so every session works on the same settings item in the Inbox.
            Outlook.StorageItem so = folder.GetStorage("outlook2jira.settings", Outlook.OlStorageIdentifierType.olIdentifyBySubject);

            // Each Add declares a setting name and its type: olText holds strings and olYesNo
            // holds the booleans read elsewhere through Value.
            so.UserProperties.Add("jiraUrl", Outlook.OlUserPropertyType.olText, false, Type.Missing);
            so.UserProperties.Add("jiraUsername", Outlook.OlUserPropertyType.olText, false, Type.Missing);
            so.UserProperties.Add("jiraPassword", Outlook.OlUserPropertyType.olText, false, Type.Missing);
            so.UserProperties.Add("projectMapping", Outlook.OlUserPropertyType.olText, false, Type.Missing);
            so.UserProperties.Add("headerInformation", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("displayConfirmation", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("displayConfirmationComment", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("displayEmbeddedBrowser", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("assignToUser", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("useDefaultIssueType", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("defaultIssueType", Outlook.OlUserPropertyType.olText, false, Type.Missing);
            so.UserProperties.Add("logging", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            so.UserProperties.Add("debugging", Outlook.OlUserPropertyType.olYesNo, false, Type.Missing);
            // Saving persists the property definitions so later reads and the options page find
            // them.
            so.Save();

          
           
            return so;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            
        }

        private void openCreateIssueDialog(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // The && short-circuits, so the server is asked for a license only when a mail is
            // selected.
            if(mail != null && checkLicense())
            {
                try
                {
                    CreateIssueDialog createIssueDialog = new CreateIssueDialog(mail, storageItem);
                    createIssueDialog.ShowDialog();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same gate as openCreateIssueDialog, but opens AddCommentDialog with the same mail and
        /// settings.
        /// </summary>
        private void openAddCommentDialog(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if(mail != null && checkLicense())
            {
                try
                {
                    AddCommentDialog addCommentDialog = new AddCommentDialog(mail, storageItem);
                    addCommentDialog.ShowDialog();
                }
                catch (Exception)
                {
                }
            }
        }

        private bool checkLicense()
        {
            if (isLicenseCheck)
            {
                // Appends the fixed path /rest/outlook2jira/latest/info to the saved jiraUrl
                // value.
                int licenseResult = getLicenseResult(storageItem.UserProperties["jiraUrl"].Value+"/rest/outlook2jira/latest/info");
                logger.Debug("LicenseResult = " + licenseResult);
                // Code 1 means licensed; 2 shows the licenseInvalid text; any other value,
                // including 0 from a failed request, shows licenseNotFound.
                if (licenseResult == 1)
                {
                    return true;
                }
                else
                {
                    if (licenseResult == 2)
                    {
                        System.Windows.Forms.MessageBox.Show(resMan.GetString("licenseInvalid"), resMan.GetString("licenseMessageBoxLabel"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return false;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(resMan.GetString("licenseNotFound"), resMan.GetString("licenseMessageBoxLabel"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return false;
                    }
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the whole response body and parses it as a 16-bit integer, so a body of "2" yields
        /// 2. A network error, an empty body or non-numeric text lands in the catch and returns 0.
        /// </summary>
        private int getLicenseResult(String url)
        {
            Stream ostream = null;
            StreamReader reader = null;

            try
            {
                WebRequest wrGETURL;

                wrGETURL = WebRequest.Create(url);
                WebResponse webResponse = wrGETURL.GetResponse();
                ostream = webResponse.GetResponseStream();

                reader = new StreamReader(ostream);
                int result = Convert.ToInt16(reader.ReadToEnd()); 

                return result;
            }
            catch
            {
                logger.Error("Could not read license.");
                return 0;
            }
            finally
            {
                // Runs on both paths; the null checks cover a failure before the reader or the
                // stream was created.
                if (reader != null)
                    reader.Close();
                if (ostream != null)
                    ostream.Close();
            }
        }

        /// <summary>
        /// Adds the icon to an ImageList to get an Image, then passes that Image to
        /// ConvertImage.Convert. If this throws, the message is shown and null is returned.
        /// </summary>
        private stdole.IPictureDisp getImage(System.Drawing.Icon icon)
        {
            stdole.IPictureDisp pictureDisp = null;

            try
            {
                    System.Windows.Forms.ImageList myList = new System.Windows.Forms.ImageList();
                    myList.Images.Add(icon);
                    pictureDisp = ConvertImage.Convert(myList.Images[0]);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message);
                }
                return pictureDisp;
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // Called from FinishInitialization in the designer part, so the Startup and Shutdown
            // handlers are attached before OnStartup raises Startup.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        #endregion
    }
}
