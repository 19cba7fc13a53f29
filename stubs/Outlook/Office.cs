// Stand-in for Office's command bars and the VSTO runtime, with only the members the add-in calls.
// A command bar is a Windows Forms menu; its controls are menu items.
using System;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        public CommandBar ActiveMenuBar;
    }

    public class CommandBar
    {
        public CommandBarControls Controls;

        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            // Only popup-or-not and Tag are compared here, and the search always descends into
            // submenus. Office's FindControl also matches Id and searches submenus only when
            // Recursive is true.
            return find(Controls.items, MsoControlType.msoControlPopup.Equals(Type), Tag);
        }

        private static CommandBarControl find(ToolStripItemCollection items, bool popup, object tag)
        {
            foreach (CommandBarControl control in items.OfType<CommandBarControl>())
            {
                CommandBarControl found = control is CommandBarPopup == popup && Equals(control.Tag, tag) ? control : find(control.DropDownItems, popup, tag);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class CommandBarControls
    {
        internal ToolStripItemCollection items;

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Id, Parameter, Before and Temporary are ignored, and the control always goes last;
            // in Office, Before sets the control's position.
            CommandBarControl control = MsoControlType.msoControlPopup.Equals(Type) ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            items.Add(control);
            return control;
        }
    }

    public class CommandBarControl : ToolStripMenuItem
    {
        public new string Tag;

        public string Caption { get { return Text; } set { Text = value; } }

        public void Delete(object Temporary)
        {
            Owner.Items.Remove(this);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get { return new CommandBarControls { items = DropDownItems }; } }
    }

    public class CommandBarButton : CommandBarControl
    {
        public new event _CommandBarButtonEvents_ClickEventHandler Click;

        protected override void OnClick(EventArgs e)
        {
            // Any CancelDefault value set by a handler is ignored here.
            bool cancel = false;
            if (Click != null)
                Click(this, ref cancel);
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    public class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }
}

namespace Microsoft.Office.Tools
{
    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object host);
        void StartCaching(object host, string memberName);
        void StopCaching(object host, string memberName);
        bool IsCached(object host, string memberName);
        bool NeedsFill(object host, string memberName);
    }

    public class Factory
    {
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object serviceProvider, object container, string primaryCookie, string identifier, object containerComponent)
        {
            return new CustomTaskPaneCollection();
        }
    }

    // The add-in shows no task panes.
    public class CustomTaskPaneCollection
    {
        public void BeginInit() { }
        public void EndInit() { }
        public void Dispose() { }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory : Microsoft.Office.Tools.Factory { }

    public class OutlookAddInBase
    {
        private IServiceProvider serviceProvider;

        public OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        // An add-in has no document to cache data in.
        public object DataHost { get { return null; } }

        public void BeginInit() { }
        public void EndInit() { }

        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }

        protected virtual void OnStartup()
        {
            if (Startup != null)
                Startup(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
                Shutdown(this, EventArgs.Empty);
        }

        // The lifecycle as the host runs it.
        internal void start()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        internal void shutdown()
        {
            OnShutdown();
        }
    }
}
