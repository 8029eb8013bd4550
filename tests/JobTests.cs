using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using PluginLib;
using Xunit;

namespace Alerts.Tests
{
    public class JobTests : System.IDisposable
    {
        private TestHost m_host = new TestHost();

        public JobTests()
        {
            TestHost.ClearSavedState();
        }

        public void Dispose()
        {
            m_host.Dispose();
        }

        [Fact]
        public void StartListsMatchingAlertsOnBothPagesAndPublishesThem()
        {
            AlertsPlugin pi = m_host.Start(m_host.Feed("c", "", "x", "m"));

            ListBox lbHome = TestHost.Find<ListBox>(pi, 0, "m_lbAlerts");
            CheckedListBox clbSettings = TestHost.Find<CheckedListBox>(pi, 1, "m_clbAlerts");
            Assert.Equal(new[] { "Alert 1", "Alert 2" }, lbHome.Items.Cast<object>().Select(o => o.ToString()));
            Assert.Equal(new[] { "Alert 1", "Alert 2" }, clbSettings.Items.Cast<object>().Select(o => o.ToString()));

            // The feed holds every alert whose dependencies are met, the marketing one included.
            XDocument xd = XDocument.Load(TestHost.UpdatesFile);
            Assert.Equal(new[] { "a1", "a2", "a4" }, xd.Descendants("item").Select(x => (string)x.Attribute("data_id")));
            Assert.Equal(new[] { "You have new alerts!" }, m_host.m_lstMessages);
        }

        [Fact]
        public void CriticalLevelChosenOnSettingsIsKeptAndCountsOnlyCriticalAlerts()
        {
            AlertsPlugin pi = m_host.Init();
            int nChanges = 0;
            pi.NotificationLevelChanged += oSender => nChanges++;
            TestHost.Find<RadioButton>(pi, 1, "m_rbCriticalAlerts").PerformClick();
            Assert.NotEqual(0, nChanges);
            Assert.Equal("Critical", pi.NotificationLevelAsString);
            Assert.Equal(0u, pi.Save());
            pi.Stop();

            pi = m_host.Start(m_host.Feed("c", ""));
            Assert.True(TestHost.Find<RadioButton>(pi, 1, "m_rbCriticalAlerts").Checked);
            Assert.Equal(new[] { "You have one new alert!" }, m_host.m_lstMessages);
        }
    }
}
