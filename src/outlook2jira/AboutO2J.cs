/*
 * Shows an About box filled from the running assembly's name and version; its OK button carries
 * DialogResult.OK, so clicking it or pressing Enter closes the form.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace outlook2jira
{
    public class AboutO2J : Form
    {
        private Label labelName;
        private Label labelVersion;
        private Button buttonOK;

        public AboutO2J()
        {
            InitializeComponent();
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            labelName.Text = assemblyName.Name;
            labelVersion.Text = "Version " + assemblyName.Version;
        }

        private void InitializeComponent()
        {
            labelName = new Label { Location = new Point(12, 15), AutoSize = true, Font = new Font(Font.FontFamily, 12, FontStyle.Bold) };
            labelVersion = new Label { Location = new Point(12, 45), AutoSize = true };
            buttonOK = new Button { Text = "OK", Location = new Point(177, 75), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { labelName, labelVersion, buttonOK });
            AcceptButton = buttonOK;
            ClientSize = new Size(264, 110);
            Text = "About";
        }
    }
}
