/*
 * Builds a borderless 776×44 strip from code: an icon, two message labels, a marquee bar and a
 * link. funcSet then applies each new status in place, so clsPanelManager can update a running
 * task's line without rebuilding the form. Colours follow the status: red for Error, amber for
 * Warning, blue otherwise.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Monitor.PanelManager
{
    /// <summary>
    /// The status line above the main form's tabs: the task's messages, a running bar while it
    /// works, and a link (ButtonText) that runs the status's Event with its Return in the link's
    /// Tag (e.g. the details of an error).
    /// </summary>
    public class frmPanelUserStatus : Form
    {
        private readonly PictureBox picImage = new PictureBox { Location = new Point(16, 12), Size = new Size(20, 20), SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Label lbMessage01 = new Label { Name = "lbMessage01", Location = new Point(44, 6), AutoSize = true, Font = new Font("Verdana", 8.25F, FontStyle.Bold) };
        private readonly Label lbMessage02 = new Label { Location = new Point(44, 24), AutoSize = true, Font = new Font("Verdana", 8.25F) };
        private readonly ProgressBar pbProgress = new ProgressBar { Size = new Size(160, 14), Style = ProgressBarStyle.Marquee, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly LinkLabel lkbButton = new LinkLabel { AutoSize = true, Font = new Font("Verdana", 8.25F), Anchor = AnchorStyles.Top | AnchorStyles.Right };
        /// <summary>
        /// Replaced on every funcSet. The link's click handler is attached once and reads this
        /// field at click time, so later statuses swap the action instead of stacking handlers.
        /// </summary>
        private LinkLabelLinkClickedEventHandler _Event;

        public frmPanelUserStatus(clsTaskStatus pTaskStatus)
        {
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(776, 44);
            // The bar and link are placed from the right edge: 776 - 180 = 596 and 776 - 380 =
            // 396. The right anchor keeps them there when the docked form is resized.
            pbProgress.Location = new Point(ClientSize.Width - 180, 15);
            lkbButton.Location = new Point(ClientSize.Width - 380, 15);
            Controls.AddRange(new Control[] { picImage, lbMessage01, lbMessage02, pbProgress, lkbButton });
            lkbButton.LinkClicked += (s, e) => _Event?.Invoke(s, e);
            funcSet(pTaskStatus);
        }

        /// <summary>Shows a new status of the running task in place.</summary>
        public void funcSet(clsTaskStatus pTaskStatus)
        {
            Tag = pTaskStatus;
            // Error is checked before Warning, so a status with both flags is shown red.
            BackColor = pTaskStatus.Error ? Color.FromArgb(253, 237, 237) : pTaskStatus.Warning ? Color.FromArgb(255, 244, 229) : Color.FromArgb(229, 246, 253);
            lbMessage01.ForeColor = lbMessage02.ForeColor = pTaskStatus.Error ? Color.FromArgb(95, 33, 32) : pTaskStatus.Warning ? Color.FromArgb(102, 60, 0) : Color.FromArgb(1, 67, 97);
            picImage.Image = pTaskStatus.Image;
            lbMessage01.Text = pTaskStatus.Message01;
            lbMessage02.Text = pTaskStatus.Message02;
            // With no second line, the first moves to 15 to sit centred in the 44-pixel strip.
            if (clsFunction.IsEmpty(pTaskStatus.Message02)) lbMessage01.Top = 15; else lbMessage01.Top = 6;
            pbProgress.Visible = pTaskStatus.Progress;
            _Event = pTaskStatus.Event;
            lkbButton.Text = pTaskStatus.ButtonText;
            lkbButton.Tag = pTaskStatus.Return;
            // An empty ButtonText hides the link, so a stale action from an earlier status cannot
            // be clicked.
            lkbButton.Visible = !clsFunction.IsEmpty(pTaskStatus.ButtonText);
        }
    }
}
