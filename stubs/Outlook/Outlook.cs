// Stand-in for Outlook: the object model the add-in calls with an in-memory store, and a host that
// loads the add-in and shows an explorer window over mail files, with Tools > Options.
// Usage: Outlook.exe ADDIN.dll MAILFILE... (a mail file: From, To, Sent and Subject lines, a blank line, the body)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox = 6 }
    public enum OlStorageIdentifierType { olIdentifyBySubject = 2 }
    public enum OlUserPropertyType { olText = 1, olYesNo = 6 }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public class Application : IServiceProvider
    {
        private Explorer explorer;

        public Application(IEnumerable<MailItem> mails)
        {
            explorer = new Explorer(this, mails);
        }

        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        public NameSpace Session = new NameSpace();

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        internal void addOptionsPages(PropertyPages pages)
        {
            if (OptionsPagesAdd != null)
                OptionsPagesAdd(pages);
        }
    }

    public class NameSpace
    {
        private Folder inbox = new Folder();

        /// <summary>
        /// Any FolderType gives the same single folder in this stub, while Outlook returns the
        /// default folder of the kind asked for, such as the inbox for olFolderInbox.
        /// </summary>
        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return inbox;
        }
    }

    public class Folder
    {
        private Dictionary<string, StorageItem> storage = new Dictionary<string, StorageItem>();

        public StorageItem GetStorage(string StorageIdentifier, OlStorageIdentifierType StorageIdentifierType)
        {
            if (!storage.ContainsKey(StorageIdentifier))
                storage[StorageIdentifier] = new StorageItem();
            return storage[StorageIdentifier];
        }
    }

    // The store lives in memory: Save has nothing to write.
    public class StorageItem
    {
        public UserProperties UserProperties = new UserProperties();

        public void Save() { }
    }

    public class UserProperties
    {
        private Dictionary<string, UserProperty> properties = new Dictionary<string, UserProperty>();

        public UserProperty this[string Name]
        {
            get { return properties.ContainsKey(Name) ? properties[Name] : null; }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            if (!properties.ContainsKey(Name))
                properties[Name] = new UserProperty { Value = Type == OlUserPropertyType.olYesNo ? (object)false : "" };
            return properties[Name];
        }
    }

    public class UserProperty
    {
        public dynamic Value;
    }

    public class MailItem
    {
        public string SenderEmailAddress { get; set; }
        public string To { get; set; }
        public DateTime SentOn { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class Selection
    {
        private IList items;

        internal Selection(IList items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        public object this[object Index] { get { return items[(int)Index - 1]; } }
    }

    public class Explorer : Form
    {
        private Application application;
        private ListBox inbox = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Subject" };

        public CommandBars CommandBars = new CommandBars();

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public Explorer(Application application, IEnumerable<MailItem> mails)
        {
            this.application = application;
            MenuStrip menu = new MenuStrip();
            CommandBars.ActiveMenuBar = new CommandBar { Controls = new CommandBarControls { items = menu.Items } };
            menu.Items.Add(new ToolStripMenuItem("Tools", null, new ToolStripMenuItem("Options...", null, (sender, e) => OptionsDialog().ShowDialog(this))));
            inbox.Items.AddRange(mails.ToArray());
            inbox.SelectedIndexChanged += (sender, e) => { if (SelectionChange != null) SelectionChange(); };
            Controls.Add(inbox);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Text = "Inbox - Outlook stand-in";
            Size = new Size(640, 400);
        }

        public Selection Selection { get { return new Selection(inbox.SelectedItems); } }

        // Each page the add-ins add is a tab; OK and Apply call Apply on each page that is dirty.
        public Form OptionsDialog()
        {
            OptionsPages pages = new OptionsPages();
            application.addOptionsPages(pages);
            Form dialog = new Form { Text = "Options", Size = new Size(560, 560) };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK }, apply = new Button { Text = "Apply" };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += pages.apply;
            apply.Click += pages.apply;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
            buttons.Controls.AddRange(new Control[] { apply, cancel, ok });
            dialog.Controls.AddRange(new Control[] { pages.tabs, buttons });
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            return dialog;
        }
    }

    internal class OptionsPages : PropertyPages
    {
        internal TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private List<PropertyPage> pages = new List<PropertyPage>();

        public void Add(object Page, string Title)
        {
            tabs.TabPages.Add(new TabPage(Title));
            tabs.TabPages[tabs.TabPages.Count - 1].Controls.Add((Control)Page);
            ((Control)Page).Dock = DockStyle.Fill;
            pages.Add((PropertyPage)Page);
        }

        public IEnumerator GetEnumerator()
        {
            return pages.GetEnumerator();
        }

        internal void apply(object sender, EventArgs e)
        {
            foreach (PropertyPage page in pages.Where(p => p.Dirty))
                page.Apply();
        }
    }

    public static class Host
    {
        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Forms.Application.Run(Start(args[0], args.Skip(1)).ActiveExplorer());
        }

        // Loads the add-in's startup class and runs its lifecycle; closing the explorer shuts it down.
        public static Application Start(string addInPath, IEnumerable<string> mailFiles)
        {
            // As Office does, the add-in's folder serves the assemblies it needs, whatever their version.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addInPath)), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            Application application = new Application(mailFiles.Select(readMail));
            Type type = Assembly.LoadFrom(addInPath).GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            OutlookAddInBase addIn = (OutlookAddInBase)Activator.CreateInstance(type, new Factory(), application);
            addIn.start();
            application.ActiveExplorer().FormClosed += (sender, e) => addIn.shutdown();
            return application;
        }

        private static MailItem readMail(string file)
        {
            string[] parts = File.ReadAllText(file).Replace("\r", "").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            Dictionary<string, string> headers = parts[0].Split('\n').Select(l => l.Split(new[] { ':' }, 2)).Where(h => h.Length == 2).ToDictionary(h => h[0], h => h[1].Trim());
            return new MailItem { SenderEmailAddress = headers["From"], To = headers["To"], SentOn = DateTime.Parse(headers["Sent"]), Subject = headers["Subject"], Body = parts.Length > 1 ? parts[1] : "" };
        }
    }
}
