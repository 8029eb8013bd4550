/*
 * Shows the alerts whose dependencies are met, marketing ones excluded, as a checked list in which
 * a ticked item marks a deleted alert, plus two radio buttons for the plugin's notification level.
 * Ticking an item calls the plugin's DeleteAlert with this page as sender, and the page ignores
 * AlertsChanged events it sent itself. Checks that come from elsewhere are applied with ItemCheck
 * unhooked, so they are not sent back. Refresh and modify events rebuild the whole list from the
 * plugin's alerts.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PluginLib;
using GabaiXmlData;

namespace Alerts
{
    public class SettingsPage : PluginPage
    {
        private AlertsPlugin m_piAlerts;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel m_tlpMain;
        private System.Windows.Forms.Label m_lblAlerts;
        private System.Windows.Forms.CheckedListBox m_clbAlerts;
        private System.Windows.Forms.LinkLabel m_lblHome;
        private System.Windows.Forms.RadioButton m_rbAllAlerts;
        private System.Windows.Forms.RadioButton m_rbCriticalAlerts;

        /// <summary>
        /// Leaves m_piAlerts null; only the Plugin constructor sets it.
        /// </summary>
        public SettingsPage()
            : base()
        {
            InitializeComponent();
        }

        public SettingsPage(Plugin piParent)
            : base(piParent)
        {
            // The parent must be an AlertsPlugin, or the cast throws InvalidCastException.
            m_piAlerts = (AlertsPlugin)piParent;

            m_sCaption = Properties.Resources.SettingsPageCaption;
            m_sPageName = "alerts.settings";

            InitializeComponent();
        }

        #region Page implementation

        /// <summary>
        /// Setting the buttons can fire CheckedChanged, which writes the level back to the plugin
        /// and raises NotificationLevelChanged before AlertsChanged is subscribed.
        /// </summary>
        public override uint Init(IPluginContainer picContainerApp)
        {
            uint uRetCode = base.Init(picContainerApp);

            SetNotificationLevelButtons();
            m_piAlerts.AlertsChanged += AlertsChangedHandler;

            return uRetCode;
        }

        /// <summary>
        /// An alert that is not in the list gives index -1; SetItemChecked then throws, and
        /// SetAlertCheckState swallows that, so the call does nothing.
        /// </summary>
        private void CheckAlert(GabaiXmlData.Alert alt, bool bCheck)
        {
            int nIndex = m_clbAlerts.Items.IndexOf(alt);
            SetAlertCheckState(nIndex, bCheck);
        }

        private void AlertsChangedHandler(object oSender, AlertsChangedEventArgs args)
        {
            // sender is not this instance, so the event originated outside the page
            if (oSender != this)
            {
                // Refresh and modify both rebuild the whole list; any other change type throws.
                switch (args.Change)
                {
                    case AlertsChangedEventArgs.ChangeType.N_ALERT_DELETED:
                        CheckAlert(args.Alert, true);
                        break;
                    case AlertsChangedEventArgs.ChangeType.N_ALERT_UNDELETED:
                        CheckAlert(args.Alert, false);
                        break;
                    case AlertsChangedEventArgs.ChangeType.N_SERVER_REFRESH:
                    case AlertsChangedEventArgs.ChangeType.N_ALERTS_MODIFIED:
                        UpdateUI(m_piAlerts.AlertsList);
                        break;
                    default:
                        throw new NotSupportedException("Unrecognized AlertsChangedEventArgs.ChangeType! ");
                }
            }
        }

        /// <summary>
        /// The page stores nothing; the level lives on the plugin, whose Save writes it.
        /// </summary>
        public override uint Save()
        {
            uint uRetCode = 0;
            return (uRetCode);
        }

        /// <summary>
        /// Both radio buttons share this handler, and a switch raises CheckedChanged on each, so it
        /// runs twice; taking the level from the critical button alone gives the same result both
        /// times.
        /// </summary>
        private void NotificationLevelCheckedChanged(object sender, EventArgs e)
        {
            m_piAlerts.NotificationLevel = m_rbCriticalAlerts.Checked ?
                AlertsPlugin.NotificationLevelType.NL_CRITICAL_ALERTS : AlertsPlugin.NotificationLevelType.NL_ALL_ALERTS;
            m_piAlerts.OnNotificationLevelChanged(this);
        }

        #endregion

        #region View state initialization

        private void SetNotificationLevelButtons()
        {
            m_rbCriticalAlerts.Checked = (m_piAlerts.NotificationLevel == AlertsPlugin.NotificationLevelType.NL_CRITICAL_ALERTS);
            m_rbAllAlerts.Checked = !m_rbCriticalAlerts.Checked;
        }

        #endregion

        #region Uninitializtion

        /// <summary>
        /// Empties the list only; the AlertsChanged subscription stays until Dispose.
        /// </summary>
        public override uint Stop()
        {
            uint uRetCode = 0;
            ResetUI();
            return (uRetCode);
        }

        private void ResetUI()
        {
            m_clbAlerts.Items.Clear();
        }

        #endregion

        #region IPluginView Members

        /// <summary>
        /// Rebuilds the list from the given alerts and ticks the deleted ones without calling
        /// DeleteAlert again.
        /// </summary>
        public void UpdateUI(Dictionary<string, GabaiXmlData.Alert>.ValueCollection vcAlerts)
        {
            ResetUI();
            m_clbAlerts.BeginUpdate();

            foreach (GabaiXmlData.Alert alt in vcAlerts)
            {
                if (!alt.Marketing && alt.DependenciesMet)
                {
                    m_clbAlerts.Items.Add(alt);

                    if (alt.Deleted)
                    {
                        // Count - 1 is the index of the item just added.
                        SetAlertCheckState(m_clbAlerts.Items.Count - 1, true);
                    }
                }
            }

            m_clbAlerts.EndUpdate();
        }

        #endregion

        #region User interface event handling

        /// <summary>
        /// ItemCheck is unhooked while the state is set, so Alerts_ItemCheck does not turn a
        /// programmatic check into a DeleteAlert call. An invalid index or other error is
        /// swallowed, and the finally block hooks the handler back.
        /// </summary>
        private void SetAlertCheckState(int nIndex, bool bChecked)
        {
            try
            {
                m_clbAlerts.ItemCheck -= Alerts_ItemCheck;
                m_clbAlerts.SetItemChecked(nIndex, bChecked);
            }
            catch (Exception)
            {
            }
            finally
            {
                m_clbAlerts.ItemCheck += Alerts_ItemCheck;
            }
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so NewValue is the state being applied;
        /// Indeterminate is not expected and throws.
        /// </summary>
        private void Alerts_ItemCheck(object oSender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                m_piAlerts.DeleteAlert(this, (GabaiXmlData.Alert)(m_clbAlerts.Items[e.Index]), true);
            }
            else if (e.NewValue == CheckState.Unchecked)
            {
                m_piAlerts.DeleteAlert(this, (GabaiXmlData.Alert)(m_clbAlerts.Items[e.Index]), false);
            }
            else
            {
                throw new NotSupportedException("Unexpected item check state!");
            }
        }

        private void Home_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Switches to the plugin's page named alerts.home.
            m_picContainerApp.SwitchPlugin(m_piAlerts, "alerts.home");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // A disposed page no longer takes the plugin's events.
            if (disposing && (m_piAlerts != null))
            {
                m_piAlerts.AlertsChanged -= AlertsChangedHandler;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsPage));
            this.m_tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_lblHome = new System.Windows.Forms.LinkLabel();
            this.m_lblAlerts = new System.Windows.Forms.Label();
            this.m_clbAlerts = new System.Windows.Forms.CheckedListBox();
            this.m_rbAllAlerts = new System.Windows.Forms.RadioButton();
            this.m_rbCriticalAlerts = new System.Windows.Forms.RadioButton();
            this.m_tlpMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tlpMain
            // 
            resources.ApplyResources(this.m_tlpMain, "m_tlpMain");
            this.m_tlpMain.Controls.Add(this.m_lblHome, 1, 0);
            this.m_tlpMain.Controls.Add(this.m_lblAlerts, 0, 0);
            this.m_tlpMain.Controls.Add(this.m_clbAlerts, 0, 1);
            this.m_tlpMain.Controls.Add(this.m_rbAllAlerts, 0, 2);
            this.m_tlpMain.Controls.Add(this.m_rbCriticalAlerts, 0, 3);
            this.m_tlpMain.Name = "m_tlpMain";
            // 
            // m_lblHome
            // 
            this.m_lblHome.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            resources.ApplyResources(this.m_lblHome, "m_lblHome");
            this.m_lblHome.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(31)))), ((int)(((byte)(32)))));
            this.m_lblHome.Name = "m_lblHome";
            this.m_lblHome.TabStop = true;
            this.m_lblHome.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Home_LinkClicked);
            // 
            // m_lblAlerts
            // 
            resources.ApplyResources(this.m_lblAlerts, "m_lblAlerts");
            this.m_lblAlerts.Name = "m_lblAlerts";
            // 
            // m_clbAlerts
            // 
            this.m_clbAlerts.CheckOnClick = true;
            this.m_tlpMain.SetColumnSpan(this.m_clbAlerts, 2);
            resources.ApplyResources(this.m_clbAlerts, "m_clbAlerts");
            this.m_clbAlerts.FormattingEnabled = true;
            this.m_clbAlerts.Name = "m_clbAlerts";
            this.m_clbAlerts.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.Alerts_ItemCheck);
            // 
            // m_rbAllAlerts
            // 
            resources.ApplyResources(this.m_rbAllAlerts, "m_rbAllAlerts");
            this.m_rbAllAlerts.Name = "m_rbAllAlerts";
            this.m_rbAllAlerts.CheckedChanged += new System.EventHandler(this.NotificationLevelCheckedChanged);
            // 
            // m_rbCriticalAlerts
            // 
            resources.ApplyResources(this.m_rbCriticalAlerts, "m_rbCriticalAlerts");
            this.m_rbCriticalAlerts.Name = "m_rbCriticalAlerts";
            this.m_rbCriticalAlerts.CheckedChanged += new System.EventHandler(this.NotificationLevelCheckedChanged);
            // 
            // SettingsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_tlpMain);
            this.Name = "SettingsPage";
            this.m_tlpMain.ResumeLayout(false);
            this.m_tlpMain.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private static TraceSource tsTracer = new TraceSource("Alerts.SettingsPage");
    }
}
