/*
 * Checks the rules the jobs rest on, each reached through the same host calls: which alerts are
 * listed, counted and published, and which calls are refused while a pass runs. Other tests cover
 * which flags survive a restart and when the plug-in stays silent. Each test starts from m_host as
 * JobTests does.
 */
using System.Linq;
using System.Xml.Linq;
using PluginLib;
using Xunit;
using static Alerts.Tests.TestHost;

namespace Alerts.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void MarketingAndUnknownDependenciesAreNeitherListedNorCounted()
        {
            // Only the first of three alerts is listed or counted, so the message is singular. a2
            // is still published, while a3 is not.
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "m", "u"));
            Assert.Equal(new[] { "Alert 1" }, Names(Home(pi)));
            Assert.Equal(new[] { "Alert 1" }, Names(Settings(pi)));
            Assert.Equal(new[] { "a1", "a2" }, XDocument.Load(UpdatesFile).Descendants("item").Select(x => (string)x.Attribute("data_id")));
            Assert.Equal(new[] { "You have one new alert!" }, m_host.m_lstMessages);
        }

        [Fact]
        public void StartIsRefusedWhileAPassRuns()
        {
            AlertsPlugin pi = m_host.Init();
            pi.ProcessServerData(m_host.Feed(""));
            Assert.Equal(0u, pi.Start());
            // A second Start during the first pass is refused, and exactly one PluginReady must
            // follow.
            Assert.Equal((uint)ReturnCode.RC_SYNCHRONIZATION_FAILURE, pi.Start());
            PumpUntil(() => m_host.m_nReadyCount == 1);
        }

        [Fact]
        public void SavedViewedComesBackAndASavedFalseNeverClearsPresented()
        {
            // a2 is unlisted on the first run, so it is saved without Presented. After the folder
            // appears it is listed and presented anew, and it counts as the one new alert despite
            // the saved false.
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "x"));
            Home(pi).Refresh();
            Assert.Equal(0u, pi.Save());
            pi.Stop();
            System.IO.Directory.CreateDirectory(m_host.m_sPresentDir + "-gone");

            m_host.m_lstMessages.Clear();
            pi = m_host.Start(m_host.Feed("", "x"));
            Assert.True(Alert(pi, "a1").Viewed);
            Assert.True(Alert(pi, "a2").Presented);
            Assert.Equal(new[] { "You have one new alert!" }, m_host.m_lstMessages);
        }

        [Fact]
        public void RefreshRaisesNothingWhenNoMatchChanged()
        {
            // When RefreshUI changes no match, AlertsChanged must not fire; WaitIdle lets the pass
            // end before the count is read.
            AlertsPlugin pi = m_host.Start(m_host.Feed("", "x"));
            int nChanges = 0;
            pi.AlertsChanged += (oSender, args) => nChanges++;
            pi.RefreshUI();
            WaitIdle(pi);
            Assert.Equal(0, nChanges);
        }

        [Fact]
        public void NoCriticalNoticeOnceTheCriticalAlertIsViewed()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("c"));
            Home(pi).Refresh();
            m_host.m_lstMessages.Clear();
            pi.CheckForCriticalItems();
            Assert.Empty(m_host.m_lstMessages);
        }

        [Fact]
        public void NoMatchingAlertLeavesTheDisabledPlaceholderCountedAsNone()
        {
            // When no alert is listed, Home shows the disabled placeholder, the count is 0 and no
            // message reaches the host.
            AlertsPlugin pi = m_host.Start(m_host.Feed("x"));
            Assert.Equal(new[] { "No alerts" }, Names(Home(pi)));
            Assert.False(Home(pi).Enabled);
            Assert.Equal(0u, pi.GetActiveItemCount());
            Assert.Empty(m_host.m_lstMessages);
        }
    }
}
