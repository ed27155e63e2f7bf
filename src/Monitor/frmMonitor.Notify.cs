/*
 * Opens the screen after a click on the scan tray balloon tip, passing true only when the tray
 * icon's Tag reads "CADEMP"; errors are swallowed unless clsFunction.IsAdmin is set, when they are
 * rethrown.
 */
using System;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        private async void notifyScan_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                // A null Tag becomes an empty string, so the Equals call below never runs on null.
                string text = notifyScan.Tag == null ? string.Empty : notifyScan.Tag.ToString();
                bool flag = false;
                if (text.Equals("CADEMP"))
                {
                    flag = true;
                }
                funcShowScreen(flag);
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin)
                {
                    throw;
                }
            }
        }

        private delegate void ExcelPanelDelegate(decimal porcentagem);
    }
}
