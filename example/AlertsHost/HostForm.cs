// The host example: a stand-in for the program that loads the plug-in. It does the host's part
// and no more: shows the pages, hands over the feed, and offers the calls a host makes later.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alerts;
using PluginLib;

namespace AlertsHost
{
    /// <summary>
    /// The constructor calls the plug-in in a fixed order: Init first, then it reads the tab image
    /// and pages, then ProcessServerData with the feed file's text, then Start. The plug-in's later
    /// calls come back through the IPluginContainer methods below.
    /// </summary>
    public class HostForm : Form, IPluginContainer
    {
        private AlertsPlugin m_piAlerts = new AlertsPlugin();
        private TabControl m_tcPages = new TabControl();
        private Label m_lblStatus = new Label();
        /// <summary>
        /// ShowUserMessage sets this from each message's flags, and the first click that acts on it
        /// clears it, so one message opens the home page at most once.
        /// </summary>
        private bool m_bStatusOpensPlugin = false;
        /// <summary>
        /// PluginReady sets this and nothing clears it; it only adds the ready mark to the caption.
        /// </summary>
        private bool m_bReady = false;

        [STAThread]
        public static void Main(string[] asArgs)
        {
            // A relative feed path, including the default, is resolved against the working
            // directory by File.ReadAllText.
            Application.Run(new HostForm(asArgs.Length > 0 ? asArgs[0] : "alerts.xml"));
        }

        public HostForm(string sFeedPath)
        {
            Size = new Size(800, 600);
            ToolStrip ts = new ToolStrip();
            ts.Items.Add("Refresh", null, (s, e) => { Report("RefreshUI", m_piAlerts.RefreshUI()); });
            ts.Items.Add("Check critical", null, (s, e) => { m_piAlerts.CheckForCriticalItems(); });
            m_lblStatus.Dock = DockStyle.Bottom;
            m_lblStatus.BorderStyle = BorderStyle.Fixed3D;
            // Keeps an ampersand in a plug-in's message text literal instead of turning it into an
            // access-key underline.
            m_lblStatus.UseMnemonic = false;
            m_lblStatus.Click += Status_Click;
            m_tcPages.Dock = DockStyle.Fill;
            m_tcPages.ImageList = new ImageList();
            // Docking is laid out from the last-added control back to the first. The status label
            // and tool strip therefore claim their edges before the tab control fills what is
            // left.
            Controls.Add(m_tcPages);
            Controls.Add(ts);
            Controls.Add(m_lblStatus);

            // A failing call is only reported, and the constructor goes on to the next call in the
            // sequence.
            Report("Init", m_piAlerts.Init(this));
            // This is the only image added, so each tab uses index 0; that fits a host that loads
            // one plug-in.
            m_tcPages.ImageList.Images.Add(m_piAlerts.TabImage);
            foreach (PluginPage pip in m_piAlerts.Pages)
            {
                TabPage tp = new TabPage(pip.Caption);
                tp.ImageIndex = 0;
                pip.Dock = DockStyle.Fill;
                tp.Controls.Add(pip);
                m_tcPages.TabPages.Add(tp);
            }
            Report("ProcessServerData", m_piAlerts.ProcessServerData(File.ReadAllText(sFeedPath)));
            Report("Start", m_piAlerts.Start());
            // The count is read again whenever the window is idle, so it follows every call and
            // RefreshUI's pass, which ends later.
            Application.Idle += (s, e) => ShowCaption();
        }

        private void Report(string sCall, uint uRetCode)
        {
            if (uRetCode != 0)
            {
                // Only nonzero codes reach the label, and each one replaces the text before it, so
                // only the latest failure shows. A number with no ReturnCode name prints as the
                // bare number.
                m_lblStatus.Text = string.Format("{0} returned {1} ({2})", sCall, uRetCode, (ReturnCode)uRetCode);
            }
        }

        private void ShowCaption()
        {
            // This is rebuilt on every idle pass. The comparison limits writes to Text to the
            // times the caption, the count or the ready mark has changed.
            string sText = string.Format("{0} ({1}){2}", m_piAlerts.Caption, m_piAlerts.GetActiveItemCount(), m_bReady ? " - ready" : "");
            if (Text != sText)
            {
                Text = sText;
            }
        }

        public void ShowUserMessage(Plugin piSender, string sCaption, string sText, UserMessageFlags nFlags, SeverityLevel nSeverity)
        {
            // Each message replaces the previous text and flag. Only a message with
            // UMF_DISP_PLGN_ON_OK makes the label respond to Status_Click.
            m_bStatusOpensPlugin = (nFlags & UserMessageFlags.UMF_DISP_PLGN_ON_OK) != 0;
            m_lblStatus.Text = string.Format("{0} [{1}]: {2}{3}", sCaption, nSeverity, sText, m_bStatusOpensPlugin ? " (click to view)" : "");
        }

        public void PluginReady(Plugin piSender)
        {
            m_bReady = true;
        }

        public void SwitchPlugin(Plugin piTarget, string sPageName)
        {
            // A page's index is used as its tab index. That holds because the constructor adds one
            // tab per page, in page order, for a single plug-in. A name that matches no page
            // leaves the selection unchanged.
            for (int i = 0; i < piTarget.Pages.Length; i++)
            {
                if (piTarget.Pages[i].PageName == sPageName)
                {
                    m_tcPages.SelectedIndex = i;
                }
            }
        }

        private void Status_Click(object sender, EventArgs e)
        {
            if (m_bStatusOpensPlugin)
            {
                // The flag is cleared first, so a second click on the same message does nothing.
                m_bStatusOpensPlugin = false;
                m_lblStatus.Text = "";
                // The home tab is selected before the plug-in hears about the click.
                SwitchPlugin(m_piAlerts, "alerts.home");
                m_piAlerts.NotificationMessageClicked();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stop drops the alerts whose flags Save harvests, so Save comes first.
            Console.WriteLine("Save returned {0}, Stop returned {1}", m_piAlerts.Save(), m_piAlerts.Stop());
            base.OnFormClosing(e);
        }
    }
}
