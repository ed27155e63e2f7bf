using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The main form's message panel: shows the task status it is given (its first message) and
    /// hides itself when the status says so. Only what the special commands call is here.
    /// </summary>
    public class clsPanelManager
    {
        private readonly Panel _Panel;
        private readonly Label _lblMessage = new Label { Name = "lblMessage", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };

        public clsPanelManager(Panel pPanel)
        {
            _Panel = pPanel;
            _Panel.Controls.Add(_lblMessage);
        }

        public void funcSet(clsTaskStatus pTaskStatus)
        {
            _lblMessage.Text = pTaskStatus.Message01;
            _lblMessage.ForeColor = pTaskStatus.Error ? System.Drawing.Color.Firebrick : System.Drawing.SystemColors.ControlText;
            _Panel.Visible = pTaskStatus.Show;
        }
    }
}
