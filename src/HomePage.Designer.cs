namespace Alerts
{
    partial class HomePage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // A disposed page no longer takes the plugin's events.
            if (disposing && (this.m_piAlerts != null))
            {
                this.m_piAlerts.AlertsChanged -= new AlertsChangedEventHandler(this.AlertsChangedHandler);
                this.m_piAlerts.NotificationLevelChanged -= new NotificationLevelChangedEventHandler(this.NotificationLevelChangedHandler);
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HomePage));
            this.m_tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_lblAlertList = new System.Windows.Forms.Label();
            this.m_pnlHeader = new System.Windows.Forms.Panel();
            this.m_lblLastUpdated = new System.Windows.Forms.Label();
            this.m_lblFirstPosted = new System.Windows.Forms.Label();
            this.m_lblCategory = new System.Windows.Forms.Label();
            this.m_lblAlertTitle = new System.Windows.Forms.Label();
            this.m_wbDetails = new System.Windows.Forms.WebBrowser();
            this.m_lbAlerts = new System.Windows.Forms.ListBox();
            this.m_btnDelete = new System.Windows.Forms.Button();
            this.m_lblSettings = new System.Windows.Forms.LinkLabel();
            this.m_ttGeneralTips = new System.Windows.Forms.ToolTip(this.components);
            this.m_tlpMain.SuspendLayout();
            this.m_pnlHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tlpMain
            // 
            resources.ApplyResources(this.m_tlpMain, "m_tlpMain");
            this.m_tlpMain.Controls.Add(this.m_lblAlertList, 0, 0);
            this.m_tlpMain.Controls.Add(this.m_pnlHeader, 0, 2);
            this.m_tlpMain.Controls.Add(this.m_wbDetails, 0, 3);
            this.m_tlpMain.Controls.Add(this.m_lbAlerts, 0, 1);
            this.m_tlpMain.Controls.Add(this.m_btnDelete, 1, 1);
            this.m_tlpMain.Controls.Add(this.m_lblSettings, 1, 0);
            this.m_tlpMain.Name = "m_tlpMain";
            // 
            // m_lblAlertList
            // 
            this.m_lblAlertList.AutoEllipsis = true;
            resources.ApplyResources(this.m_lblAlertList, "m_lblAlertList");
            this.m_lblAlertList.Name = "m_lblAlertList";
            // 
            // m_pnlHeader
            // 
            this.m_pnlHeader.BackColor = System.Drawing.Color.FromArgb(222, 223, 213);
            this.m_pnlHeader.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_tlpMain.SetColumnSpan(this.m_pnlHeader, 2);
            this.m_pnlHeader.Controls.Add(this.m_lblLastUpdated);
            this.m_pnlHeader.Controls.Add(this.m_lblFirstPosted);
            this.m_pnlHeader.Controls.Add(this.m_lblCategory);
            this.m_pnlHeader.Controls.Add(this.m_lblAlertTitle);
            resources.ApplyResources(this.m_pnlHeader, "m_pnlHeader");
            this.m_pnlHeader.Name = "m_pnlHeader";
            // 
            // m_lblLastUpdated
            // 
            resources.ApplyResources(this.m_lblLastUpdated, "m_lblLastUpdated");
            this.m_lblLastUpdated.Name = "m_lblLastUpdated";
            // 
            // m_lblFirstPosted
            // 
            resources.ApplyResources(this.m_lblFirstPosted, "m_lblFirstPosted");
            this.m_lblFirstPosted.Name = "m_lblFirstPosted";
            // 
            // m_lblCategory
            // 
            resources.ApplyResources(this.m_lblCategory, "m_lblCategory");
            this.m_lblCategory.ForeColor = System.Drawing.Color.FromArgb(204, 0, 0);
            this.m_lblCategory.Name = "m_lblCategory";
            // 
            // m_lblAlertTitle
            // 
            this.m_lblAlertTitle.AutoEllipsis = true;
            resources.ApplyResources(this.m_lblAlertTitle, "m_lblAlertTitle");
            this.m_lblAlertTitle.Name = "m_lblAlertTitle";
            // 
            // m_wbDetails
            // 
            this.m_wbDetails.AllowWebBrowserDrop = false;
            this.m_tlpMain.SetColumnSpan(this.m_wbDetails, 2);
            resources.ApplyResources(this.m_wbDetails, "m_wbDetails");
            this.m_wbDetails.IsWebBrowserContextMenuEnabled = false;
            this.m_wbDetails.MinimumSize = new System.Drawing.Size(15, 16);
            this.m_wbDetails.Name = "m_wbDetails";
            this.m_wbDetails.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.Details_Navigating);
            // 
            // m_lbAlerts
            // 
            resources.ApplyResources(this.m_lbAlerts, "m_lbAlerts");
            this.m_lbAlerts.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_lbAlerts.FormattingEnabled = true;
            this.m_lbAlerts.Name = "m_lbAlerts";
            this.m_lbAlerts.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.Alerts_DrawItem);
            this.m_lbAlerts.SelectedIndexChanged += new System.EventHandler(this.Alerts_SelectedIndexChanged);
            // 
            // m_btnDelete
            // 
            resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_ttGeneralTips.SetToolTip(this.m_btnDelete, resources.GetString("m_btnDelete.ToolTip"));
            this.m_btnDelete.UseVisualStyleBackColor = true;
            this.m_btnDelete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // m_lblSettings
            // 
            this.m_lblSettings.ActiveLinkColor = System.Drawing.Color.FromArgb(204, 0, 0);
            resources.ApplyResources(this.m_lblSettings, "m_lblSettings");
            this.m_lblSettings.LinkColor = System.Drawing.Color.FromArgb(35, 31, 32);
            this.m_lblSettings.Name = "m_lblSettings";
            this.m_lblSettings.TabStop = true;
            this.m_lblSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Settings_LinkClicked);
            // 
            // HomePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_tlpMain);
            this.Name = "HomePage";
            this.m_tlpMain.ResumeLayout(false);
            this.m_tlpMain.PerformLayout();
            this.m_pnlHeader.ResumeLayout(false);
            this.m_pnlHeader.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel m_tlpMain;
        private System.Windows.Forms.Label m_lblAlertList;
        private System.Windows.Forms.LinkLabel m_lblSettings;
        private System.Windows.Forms.Button m_btnDelete;
        private System.Windows.Forms.Panel m_pnlHeader;
        private System.Windows.Forms.WebBrowser m_wbDetails;
        private System.Windows.Forms.ListBox m_lbAlerts;
        private System.Windows.Forms.Label m_lblAlertTitle;
        private System.Windows.Forms.Label m_lblCategory;
        private System.Windows.Forms.Label m_lblLastUpdated;
        private System.Windows.Forms.Label m_lblFirstPosted;
        private System.Windows.Forms.ToolTip m_ttGeneralTips;
    }
}
