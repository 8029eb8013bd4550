/*
 * Drives an AlertsPlugin through the calls a host makes (Init, ProcessServerData, Start,
 * RefreshUI, Save, Stop). Each test then checks its two pages, the messages and page switches
 * m_host records, the registry and the published updates file. Feed takes one argument per alert;
 * the alerts are named Alert 1, Alert 2 and so on, with data ids a1, a2 and so on. Work that ends
 * after a call returns is awaited with PumpUntil before any assertion. Private members are reached
 * through CallPrivate, and controls are found by page index and field name through Find.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using PluginLib;
using Xunit;
using static Alerts.Tests.TestHost;

namespace Alerts.Tests
{
    /// <summary>
    /// One test a job of the plug-in, run as the host runs it.
    /// </summary>
    public class JobTests : HostTest
    {
        /// <summary>
        /// The plug-in must have exactly two pages, home then settings, because the host maps page
        /// index to tab index. A second Init returns RC_INVALID_STATE rather than throwing.
        /// </summary>
        [Fact]
        public void SecondInitIsRefused()
        {
            AlertsPlugin pi = m_host.Init();
            Assert.Equal(new[] { "alerts.home", "alerts.settings" }, pi.Pages.Select(pip => pip.PageName));
            Assert.Equal((uint)ReturnCode.RC_INVALID_STATE, pi.Init(m_host));
        }

        [Fact]
        public void ProcessServerDataRefusesEmptyTextBadDataAndDataWhileAPassRuns()
        {
            AlertsPlugin pi = m_host.Init();
            // An empty string is refused as an argument, while a feed with one alert loads and
            // returns 0.
            Assert.Equal((uint)ReturnCode.RC_INVALID_ARGUMENT, pi.ProcessServerData(""));
            Assert.Equal(0u, pi.ProcessServerData(m_host.Feed("")));
            // Malformed data or a repeated data id fails and keeps the earlier load whole.
            Assert.Equal((uint)ReturnCode.RC_FAILURE, pi.ProcessServerData(m_host.Feed("", "").Replace("</gabai_data>", "")));
            Assert.Equal((uint)ReturnCode.RC_FAILURE, pi.ProcessServerData(m_host.Feed("", "", "").Replace("\"a3\"", "\"a2\"")));
            Assert.Equal(0u, pi.Start());
            // Once Start's pass is running, new data is refused rather than queued. Home therefore
            // still lists only the one alert loaded before the two failed loads.
            Assert.Equal((uint)ReturnCode.RC_SYNCHRONIZATION_FAILURE, pi.ProcessServerData(m_host.Feed("", "")));
            // Waiting on m_nReadyCount lets the pass end before the list is read.
            PumpUntil(() => m_host.m_nReadyCount > 0);
            Assert.Equal(new[] { "Alert 1" }, Names(Home(pi)));
        }

        [Fact]
        public void StartListsMatchingAlertsOnBothPagesAndPublishesThem()
        {
            // Of four alerts, the first two are listed on both pages. The third is in neither list
            // nor the updates file, and the fourth appears only in the updates file.
            AlertsPlugin pi = m_host.Start(m_host.Feed("c", "", "x", "m"));

            Assert.Equal(new[] { "Alert 1", "Alert 2" }, Names(Home(pi)));
            Assert.Equal(new[] { "Alert 1", "Alert 2" }, Names(Settings(pi)));

            // The feed holds every alert whose dependencies are met, the marketing one included.
            XDocument xd = XDocument.Load(UpdatesFile);
            Assert.Equal(new[] { "a1", "a2", "a4" }, xd.Descendants("item").Select(x => (string)x.Attribute("data_id")));
            // The plug-in joins the path with a backslash, which MONO_IOMAP maps.
            string sPublished = (string)Registry.CurrentUser.OpenSubKey(pi.RegPath + "\\Publishing").GetValue("AlertDataPath");
            // GetFullPath resolves the stored path so it can be compared with UpdatesFile.
            Assert.Equal(UpdatesFile, System.IO.Path.GetFullPath(sPublished.Replace('\\', '/')));
            Assert.Equal(new[] { "You have new alerts!" }, m_host.m_lstMessages);
        }

        [Fact]
        public void SelectingAnAlertOnHomeShowsItsDetailsAndMarksItViewed()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "c"));
            Home(pi).SelectedIndex = 1;
            Home(pi).Refresh();

            // The detail labels are read from the home page's private fields by name, so renaming
            // those fields breaks these tests.
            Assert.Equal("Alert 2", Find<Label>(pi, 0, "m_lblAlertTitle").Text);
            Assert.Equal("[CRITICAL ALERT]", Find<Label>(pi, 0, "m_lblCategory").Text);
            Assert.StartsWith("First posted:", Find<Label>(pi, 0, "m_lblFirstPosted").Text);
            Assert.StartsWith("Last updated:", Find<Label>(pi, 0, "m_lblLastUpdated").Text);
            // Selecting the alert is enough to set Viewed; no button is pressed.
            Assert.True(Alert(pi, "a2").Viewed);
        }

        [Fact]
        public void DeleteOnHomeSelectsTheNeighbourAndChecksTheAlertOnSettings()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "", ""));
            // Deleting Alert 2 at index 1 moves the selection to the row that takes its place,
            // Alert 3. Alert 2 then shows checked on Settings, where a check means deleted.
            Home(pi).SelectedIndex = 1;
            Find<Button>(pi, 0, "m_btnDelete").PerformClick();

            Assert.Equal(new[] { "Alert 1", "Alert 3" }, Names(Home(pi)));
            Assert.Equal("Alert 3", Home(pi).SelectedItem.ToString());
            Assert.Equal(new[] { "Alert 2" }, Settings(pi).CheckedItems.Cast<object>().Select(o => o.ToString()));

            // Deleting the last row selects the new last row.
            Find<Button>(pi, 0, "m_btnDelete").PerformClick();
            Assert.Equal("Alert 1", Home(pi).SelectedItem.ToString());
        }

        [Fact]
        public void CheckingOnSettingsDeletesAndUncheckingRestoresOnHome()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("", ""));
            // Checking Alert 1 on Settings removes it from Home and sets Deleted. Unchecking puts
            // it back in its old place and selects it.
            Settings(pi).SetItemChecked(0, true);
            Assert.Equal(new[] { "Alert 2" }, Names(Home(pi)));
            Assert.True(Alert(pi, "a1").Deleted);

            Settings(pi).SetItemChecked(0, false);
            Assert.Equal(new[] { "Alert 1", "Alert 2" }, Names(Home(pi)));
            Assert.Equal("Alert 1", Home(pi).SelectedItem.ToString());
        }

        [Fact]
        public void PageLinksSwitchPagesThroughTheHost()
        {
            AlertsPlugin pi = m_host.Init();
            foreach (LinkLabel ll in new[] { Find<LinkLabel>(pi, 0, "m_lblSettings"), Find<LinkLabel>(pi, 1, "m_lblHome") })
            {
                // OnLinkClicked is protected, so it is invoked by name to raise the same event as
                // a user's click. The host must record the settings page, then the home page.
                CallPrivate(ll, typeof(LinkLabel), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(ll.Links[0]));
            }
            Assert.Equal(new[] { "alerts.settings", "alerts.home" }, m_host.m_lstSwitches);
        }

        [Fact]
        public void CriticalLevelChosenOnSettingsIsKeptAndCountsOnlyCriticalAlerts()
        {
            AlertsPlugin pi = m_host.Init();
            int nChanges = 0;
            // The event only has to fire at least once; the exact number of raises is not checked.
            pi.NotificationLevelChanged += oSender => nChanges++;
            Find<RadioButton>(pi, 1, "m_rbCriticalAlerts").PerformClick();
            Assert.NotEqual(0, nChanges);
            Assert.Equal("Critical", pi.NotificationLevelAsString);
            // The level is saved and the plug-in stopped. The next Start must show the critical
            // button checked again.
            Assert.Equal(0u, pi.Save());
            pi.Stop();

            pi = m_host.Start(m_host.Feed("c", ""));
            Assert.True(Find<RadioButton>(pi, 1, "m_rbCriticalAlerts").Checked);
            // With the critical level, only one of the two alerts counts, so the singular wording
            // is expected.
            Assert.Equal(new[] { "You have one new alert!" }, m_host.m_lstMessages);
        }

        [Fact]
        public void RefreshListsAnAlertWhoseDependencyAppearedAndKeepsTheSelection()
        {
            // Alert 2 is not listed at first. Creating the folder meets its dependency, and the
            // pass RefreshUI starts, which ends after it returns 0, adds it. The selection stays
            // on Alert 3 although that alert's index moves from 1 to 2.
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "x", ""));
            Home(pi).SelectedIndex = 1;
            System.IO.Directory.CreateDirectory(m_host.m_sPresentDir + "-gone");

            Assert.Equal(0u, pi.RefreshUI());
            PumpUntil(() => Home(pi).Items.Count == 3);
            Assert.Equal(new[] { "Alert 1", "Alert 2", "Alert 3" }, Names(Settings(pi)));
            Assert.Equal("Alert 3", Home(pi).SelectedItem.ToString());
        }

        /// <summary>
        /// While a critical alert is unviewed, the check sends one notice, and a click on it
        /// selects Alert 2. Once Alert 2 is viewed, a second click leaves the user's own choice,
        /// Alert 1, selected.
        /// </summary>
        [Fact]
        public void CriticalNoticeSelectsTheUnviewedCriticalAlertOnce()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "c"));
            m_host.m_lstMessages.Clear();
            pi.CheckForCriticalItems();
            Assert.Equal(new[] { "New alerts have been received" }, m_host.m_lstMessages);

            pi.NotificationMessageClicked();
            Assert.Equal("Alert 2", Home(pi).SelectedItem.ToString());
            Home(pi).SelectedIndex = 0;
            pi.NotificationMessageClicked();
            Assert.Equal("Alert 1", Home(pi).SelectedItem.ToString());
        }

        [Fact]
        public void ActiveItemCountIsTheNumberListedOnHome()
        {
            // Four alerts, of which the second and fourth are not listed on Home, give a count of
            // 2.
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "x", "", "m"));
            Assert.Equal(2u, pi.GetActiveItemCount());
        }

        /// <summary>
        /// Checking Alert 2 deletes it. After Save, Stop and a fresh Start with the same feed, it
        /// is still off Home and checked on Settings.
        /// </summary>
        [Fact]
        public void DeletionSavedSurvivesARestart()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("", ""));
            Settings(pi).SetItemChecked(1, true);
            Assert.Equal(0u, pi.Save());
            pi.Stop();

            pi = m_host.Start(m_host.Feed("", ""));
            Assert.Equal(new[] { "Alert 1" }, Names(Home(pi)));
            Assert.Equal(new[] { "Alert 2" }, Settings(pi).CheckedItems.Cast<object>().Select(o => o.ToString()));
        }

        /// <summary>
        /// Stop empties AlertsList, leaves Home with only the disabled No alerts placeholder, and
        /// clears every item from Settings.
        /// </summary>
        [Fact]
        public void StopDropsTheAlertsAndResetsBothPages()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("", ""));
            Assert.Equal(0u, pi.Stop());
            Assert.Empty(pi.AlertsList);
            Assert.Equal(new[] { "No alerts" }, Names(Home(pi)));
            Assert.False(Home(pi).Enabled);
            Assert.Empty(Settings(pi).Items);
        }

        [Fact]
        public void OnlyHttpHttpsAndMailtoLinksLeaveTheDetails()
        {
            AlertsPlugin pi = m_host.Init();
            // A file address must be cancelled by the details browser's Navigating handler.
            WebBrowserNavigatingEventArgs args = new WebBrowserNavigatingEventArgs(new Uri("file:///etc/hostname"), "");
            CallPrivate(pi.Pages[0], typeof(HomePage), "Details_Navigating", null, args);
            Assert.True(args.Cancel);

            // IsBrowserUrl is called with no instance. The scheme check ignores case, so HTTPS
            // passes, while javascript and a relative address fail.
            Func<string, object> fIsBrowserUrl = s => CallPrivate(null, typeof(HomePage), "IsBrowserUrl", new Uri(s, UriKind.RelativeOrAbsolute));
            Assert.Equal(new object[] { true, true, true, false, false },
                new[] { "http://a.example", "HTTPS://a.example", "mailto:a@a.example", "javascript:alert(1)", "page.html" }.Select(fIsBrowserUrl));
        }
    }
}
