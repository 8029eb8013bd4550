/*
 * Shows the plugin's alerts in an owner-drawn list box, with a header and an embedded browser
 * describing the selected one. Init resets the list and subscribes to the plugin's events.
 * AlertsChangedHandler then rebuilds or edits the list by change kind, skipping events whose
 * sender is this page. When no alert qualifies, the list holds one disabled string placeholder,
 * which the draw, count and selection code tell apart from Alert items by type. Links clicked in
 * the details never load in place; only web and mail links are passed to the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using GabaiXmlData;

namespace Alerts
{
    public partial class HomePage : PluginLib.PluginPage
    {
        public HomePage()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The parent must be an AlertsPlugin, or the cast throws. Item height is set after
        /// InitializeComponent because the font exists only then. For example, a 13.2-pixel font
        /// gives ceiling 14 plus 2 * 2 margin, so rows are 18 pixels.
        /// </summary>
        public HomePage(PluginLib.Plugin piParent)
            : base(piParent)
        {
            this.m_piAlerts = (AlertsPlugin)piParent;
            this.m_sCaption = Alerts.Properties.Resources.HomePageCaption;
            this.m_sPageName = "alerts.home";

            this.InitializeComponent();

            this.m_lbAlerts.ItemHeight =
                (int)Math.Ceiling(this.m_lbAlerts.Font.GetHeight()) +
                HomePage.N_LBOX_VERT_MARGIN * 2;
        }

        public override uint Init(PluginLib.IPluginContainer picContainerApp)
        {
            uint nReturn = base.Init(picContainerApp);

            // Resetting before subscribing means the list shows the placeholder until the first
            // change event arrives; Dispose removes both subscriptions.
            this.ResetUI();
            this.m_piAlerts.AlertsChanged += new AlertsChangedEventHandler(this.AlertsChangedHandler);
            this.m_piAlerts.NotificationLevelChanged += new NotificationLevelChangedEventHandler(this.NotificationLevelChangedHandler);

            return nReturn;
        }

        private void SelectFirstItem()
        {
            // A disabled list holds only the placeholder, so there is nothing to select. Any
            // exception from setting index 0 is swallowed.
            if (this.m_lbAlerts.Enabled)
            {
                try
                {
                    this.m_lbAlerts.SelectedIndex = 0;
                }
                catch (Exception)
                {
                }
            }
        }

        private void AlertsChangedHandler(object oSender, AlertsChangedEventArgs args)
        {
            // Events raised with this page as sender are ignored, since the page has already
            // updated itself.
            if (oSender != this)
            {
                switch (args.Change)
                {
                case AlertsChangedEventArgs.ChangeType.N_ALERT_DELETED:
                    this.RemoveAlert(args.Alert);
                    break;

                case AlertsChangedEventArgs.ChangeType.N_ALERT_UNDELETED:
                    this.AddAlert(args.Alert);
                    break;

                // A server refresh rebuilds the list and moves the selection to the top, while a
                // modification rebuilds it but keeps the current alert selected.
                case AlertsChangedEventArgs.ChangeType.N_SERVER_REFRESH:
                    this.UpdateUI(this.m_piAlerts.AlertsList);
                    this.SelectFirstItem();
                    break;

                case AlertsChangedEventArgs.ChangeType.N_ALERTS_MODIFIED:
                    this.UpdateUIPreserveSelection(this.m_piAlerts.AlertsList);
                    break;

                default:
                    // A change kind with no case here surfaces as an exception to whoever raised
                    // the event.
                    throw new NotSupportedException("Unrecognized AlertsChangedEventArgs.ChangeType! ");
                }
            }
        }

        private void NotificationLevelChangedHandler(object oSender)
        {
        }

        public override uint Save()
        {
            uint nReturn = 0;   // Indicates success.

            return nReturn;
        }

        public override uint Stop()
        {
            uint nReturn = 0;   // Indicates success.

            // Stop only returns the list to the placeholder; the event subscriptions stay in place
            // until Dispose.
            this.ResetUI();

            return nReturn;
        }

        private void ResetUI()
        {
            this.m_lbAlerts.Items.Clear();
            // The placeholder is a plain string rather than an Alert, which is how other methods
            // recognise an empty list.
            this.m_lbAlerts.Items.Add(Alerts.Properties.Resources.NoAlertsMsg);
            this.m_lbAlerts.Enabled = false;
            this.m_btnDelete.Enabled = false;

            this.DisplayAlertDetails(null);
        }

        public void SelectAlert(Alert alt)
        {
            this.m_lbAlerts.SelectedItem = alt;
        }

        public void UpdateUI(Dictionary<string, Alert>.ValueCollection vcAlerts)
        {
            // The placeholder from ResetUI is cleared only when the first qualifying alert
            // arrives. If none qualifies, the list stays disabled with its message.
            this.ResetUI();

            bool bCleared = false;

            this.m_lbAlerts.BeginUpdate();

            foreach (Alert alt in vcAlerts)
            {
                // An alert is listed only when it is not marketing, its dependencies are met and
                // it is not deleted. Items keep the value collection's enumeration order.
                if (!alt.Marketing &&
                     alt.DependenciesMet &&
                    !alt.Deleted)
                {
                    if (!bCleared)
                    {
                        this.m_lbAlerts.Items.Clear();
                        bCleared = true;
                    }

                    this.m_lbAlerts.Items.Add(alt);

                    // Every alert that is listed is passed to the plugin's new-alert tracking on
                    // every rebuild.
                    this.m_piAlerts.TrackNewAlerts(alt);
                }
            }

            this.m_lbAlerts.EndUpdate();

            if (bCleared)
            {
                this.m_lbAlerts.Enabled = true;
            }
        }

        private void UpdateUIPreserveSelection(Dictionary<string, Alert>.ValueCollection vcAlerts)
        {
            // The selection is read first because UpdateUI clears the items. It is then restored
            // by reference to the same Alert object.
            Alert altSelected = this.GetSelectedAlert();

            this.UpdateUI(vcAlerts);

            if (altSelected != null)
            {
                this.SelectAlert(altSelected);
            }
        }

        private void Settings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.m_picContainerApp.SwitchPlugin(this.m_piAlerts, "alerts.settings");
        }

        /// <summary>
        /// Note:  This method is meant to be targeted for a ListBox's DrawItem event handler and
        ///  to be called only in that context, and nowhere else.
        /// </summary>
        private void DrawAlertItem(Alert alt, ListBox lbSender, DrawItemEventArgs args)
        {
            // Painting a row in the selected state is what marks its alert as viewed.
            if ((args.State & DrawItemState.Selected) != 0)
            {
                alt.Viewed = true;
            }

            Bitmap bmp = (alt.Critical) ?
                Alerts.Properties.Resources.Newspaper_16x16 : Alerts.Properties.Resources.Newspaper_16x16bw;

            ImageAttributes attr = new ImageAttributes();
            // The icon's top-left pixel becomes the transparency key, so every pixel of that
            // colour is left undrawn.
            Color clrTransparentKey = bmp.GetPixel(0, 0);
            attr.SetColorKey(clrTransparentKey, clrTransparentKey);

            // Centers the icon in the row; for example, an 18-pixel row and a 16-pixel bitmap give
            // a 1-pixel top margin.
            int nVertMargin = (lbSender.ItemHeight - bmp.Size.Height) / 2;

            Rectangle rDestRect = new Rectangle(
                args.Bounds.X + 3,
                args.Bounds.Y + nVertMargin,
                bmp.Size.Width,
                bmp.Size.Height);

            args.Graphics.DrawImage(bmp, rDestRect, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attr);
            // Each read of the resource gives a new bitmap, so both are this draw's own.
            attr.Dispose();
            bmp.Dispose();

            // The text starts 25 pixels in, past the icon drawn at 3 pixels, and sits
            // N_LBOX_VERT_MARGIN below the row top.
            RectangleF rTextRect = new RectangleF(
                args.Bounds.Left + 25,
                args.Bounds.Top + HomePage.N_LBOX_VERT_MARGIN,
                args.Bounds.Width - 25,
                args.Bounds.Height - HomePage.N_LBOX_VERT_MARGIN);

            Color clrFgrnd = args.ForeColor;
            // Critical alerts are drawn in red except when selected, where the supplied highlight
            // foreground is kept.
            if (alt.Critical &&
               (args.State & DrawItemState.Selected) != DrawItemState.Selected)
            {
                clrFgrnd = CLR_SOLVIMEX_RED;
            }

            SolidBrush brFgrnd = new SolidBrush(clrFgrnd);
            args.Graphics.DrawString(
                alt.ToString(),
                this.Font,
                brFgrnd,
                rTextRect);
            brFgrnd.Dispose();
        }

        private void Alerts_DrawItem(object sender, DrawItemEventArgs args)
        {
            // The background is painted before the index check, so an empty list still paints its
            // focus area.
            args.DrawBackground();

            if (args.Index < 0)
            {
                return;
            }

            System.Drawing.Graphics gfx = args.Graphics;
            System.Windows.Forms.ListBox lbSender = (System.Windows.Forms.ListBox)sender;

            Alert alt = lbSender.Items[args.Index] as Alert;
            // Any item that is not an Alert, namely the placeholder, is drawn as plain text.
            if (alt == null)
            {
                // This must be the "No alerts" item.
                object oItem = lbSender.Items[args.Index];

                SolidBrush brFgrnd = new SolidBrush(args.ForeColor);
                gfx.DrawString(oItem.ToString(), this.Font, brFgrnd, args.Bounds);
                brFgrnd.Dispose();
            }
            else
            {
                this.DrawAlertItem(alt, lbSender, args);
            }
        }

        private void Alerts_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lbSender = (ListBox)sender;

            bool bSomethingSelected = (lbSender.SelectedIndex > -1);
            // With no selection, GetSelectedAlert yields null and the details fall back to the
            // no-selection message.
            this.m_btnDelete.Enabled = bSomethingSelected;

            Alert altSelected = this.GetSelectedAlert();
            this.DisplayAlertDetails(altSelected);
        }

        private void DisplayAlertDetails(Alert alt)
        {
            // A null alert blanks every header label and the browser and shows the no-selection
            // title.
            if (alt == null)
            {
                this.m_lblAlertTitle.Text = Alerts.Properties.Resources.NoAlertSelectedMsg;
                this.m_lblCategory.Text = "";
                this.m_lblFirstPosted.Text = "";
                this.m_lblLastUpdated.Text = "";
                this.m_wbDetails.DocumentText = "";
            }
            else
            {
                this.m_lblAlertTitle.Text = alt.Name;
                this.m_lblCategory.Text =
                    alt.Critical ? Alerts.Properties.Resources.CriticalAlertMsg : "";
                // Dates appear as the label, one space and the short date; a missing date leaves
                // the label empty.
                this.m_lblFirstPosted.Text = alt.Posted.HasValue ?
                    Alerts.Properties.Resources.FirstPostedLbl + ' ' + alt.Posted.Value.ToShortDateString() : "";
                this.m_lblLastUpdated.Text = alt.Updated.HasValue ?
                    Alerts.Properties.Resources.LastUpdatedLbl + ' ' + alt.Updated.Value.ToShortDateString() : "";
                this.m_wbDetails.DocumentText = alt.HtmlDesc;
            }
        }

        private void AddAlert(Alert alt)
        {
            // Rebuilding the whole list lets the filter in UpdateUI decide whether the restored
            // alert shows and where.
            this.UpdateUI(this.m_piAlerts.AlertsList);
            this.m_lbAlerts.SelectedItem = alt;
        }

        private void RemoveAlert(Alert alt)
        {
            // Removal goes by item equality, so an alert not in the list changes nothing. An
            // emptied list falls back to the placeholder.
            this.m_lbAlerts.Items.Remove(alt);

            if (this.m_lbAlerts.Items.Count == 0)
            {
                this.ResetUI();
            }
        }

        private void Delete_Click(object sender, EventArgs e)
        {
            Alert alt = this.GetSelectedAlert();

            // The index is captured before DeleteAlert so the row can be removed and a neighbour
            // chosen afterwards.
            int nPriorListIndex = this.m_lbAlerts.SelectedIndex;

            this.m_piAlerts.DeleteAlert(this, alt, true);
            this.m_lbAlerts.Items.RemoveAt(nPriorListIndex);

            // Try selecting a different event as the selected event on the UI.
            int nCount = this.m_lbAlerts.Items.Count;
            if (nCount > 0)
            {
                // With 5 rows, deleting index 1 selects the row that followed it at index 1.
                // Deleting index 4 leaves 4 rows, so min(4, 3) selects the new last row.
                this.m_lbAlerts.SelectedIndex = Math.Min(nPriorListIndex, nCount - 1);
            }
            else
            {
                this.ResetUI();
            }
        }

        internal uint GetActiveAlertCount()
        {
            uint nCount = (uint)this.m_lbAlerts.Items.Count;

            // A single string item is the placeholder and counts as zero alerts.
            if (nCount == 1)
            {
                // See if the only item is the "No alerts found" message.
                object oItem = this.m_lbAlerts.Items[0];
                if (oItem is string)
                {
                    nCount = 0;
                }
            }

            return nCount;
        }

        private Alert GetSelectedAlert()
        {
            Alert alt = null;

            try
            {
                // An index of -1 or the placeholder string makes this throw; both cases return
                // null.
                alt = (Alert)this.m_lbAlerts.Items[this.m_lbAlerts.SelectedIndex];
            }
            catch (Exception)
            {
            }

            return alt;
        }

        private void Details_Navigating(object sender, WebBrowserNavigatingEventArgs args)
        {
            string sUrl = args.Url.ToString();

            // about:blank is allowed because assigning DocumentText navigates there. Every other
            // navigation is cancelled inside the embedded browser.
            if (sUrl != "about:blank")
            {
                args.Cancel = true;

                if (!HomePage.IsBrowserUrl(args.Url))
                {
                    return;
                }

                // The URL is opened through the shell, and a failure is shown in a message box
                // instead of propagating.
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.UseShellExecute = true;
                    psi.FileName = sUrl;
                    Process.Start(psi);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, Alerts.Properties.Resources.PluginCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        private static bool IsBrowserUrl(Uri uri)
        {
            // Null or relative URIs fail, and the scheme must be http, https or mailto in any
            // letter case.
            return uri != null && uri.IsAbsoluteUri &&
                (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(uri.Scheme, Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The owning plugin, which supplies the alert list and events and performs deletions.
        /// </summary>
        private AlertsPlugin m_piAlerts;

        /// <summary>
        /// Pixels kept above and below the text in each row, used both for item height and for text
        /// placement.
        /// </summary>
        private const int N_LBOX_VERT_MARGIN = 2;

        /// <summary>
        /// Foreground for critical alerts that are not selected.
        /// </summary>
        private static readonly Color CLR_SOLVIMEX_RED = Color.FromArgb(204, 0, 0);

        private static TraceSource tsTracer = new TraceSource("Alerts.HomePage");
    }
}
