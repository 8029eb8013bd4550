using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alerts;
using Microsoft.Win32;
using PluginLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alerts.Tests
{
    /// <summary>
    /// The host's part: records what the plug-in tells it, shows the pages in a form, and pumps
    /// messages so the background passes complete on this thread as they do in a host.
    /// </summary>
    public class TestHost : IPluginContainer, IDisposable
    {
        public List<string> m_lstMessages = new List<string>();
        public List<string> m_lstSwitches = new List<string>();
        public int m_nReadyCount = 0;
        public Form m_frm = new Form();
        public string m_sPresentDir = Path.Combine(Path.GetTempPath(), "alerts-test-" + Guid.NewGuid().ToString("N"));

        public void ShowUserMessage(Plugin piSender, string sCaption, string sText, UserMessageFlags nFlags, SeverityLevel nSeverity)
        {
            m_lstMessages.Add(sText);
        }

        public void PluginReady(Plugin piSender)
        {
            m_nReadyCount++;
        }

        public void SwitchPlugin(Plugin piTarget, string sPageName)
        {
            m_lstSwitches.Add(sPageName);
        }

        public TestHost()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Directory.CreateDirectory(m_sPresentDir);
        }

        /// <summary>
        /// A feed of alerts a1..: "c" critical, "m" marketing, "x" with an unmet dependency, "u"
        /// with an unknown one.
        /// </summary>
        public string Feed(params string[] asKinds)
        {
            string sFeed = "<gabai_data pub_date=\"2026-12-01T08:00:00\">" +
                "<machine_depends data_id=\"md.here\" path=\"" + m_sPresentDir + "\" />" +
                "<machine_depends data_id=\"md.gone\" path=\"" + m_sPresentDir + "-gone\" />";
            for (int i = 0; i < asKinds.Length; i++)
            {
                sFeed += string.Format("<user_alert data_id=\"a{0}\" name=\"Alert {0}\" critical=\"{1}\" marketing=\"{2}\" " +
                    "posted=\"2026-11-20\" updated=\"2026-12-01\" depends_show=\"{3}\"><![CDATA[<p>Alert {0}</p>]]></user_alert>",
                    i + 1, asKinds[i].Contains("c") ? "true" : "false", asKinds[i].Contains("m") ? "true" : "false",
                    asKinds[i].Contains("x") ? "md.gone" : asKinds[i].Contains("u") ? "md.unknown" : "md.here");
            }
            return sFeed + "</gabai_data>";
        }

        /// <summary>
        /// Inits a new plug-in and shows its pages in place of any earlier ones.
        /// </summary>
        public AlertsPlugin Init()
        {
            AlertsPlugin pi = new AlertsPlugin();
            Assert.Equal(0u, pi.Init(this));
            m_frm.Controls.Clear();
            foreach (PluginPage pip in pi.Pages)
            {
                pip.Dock = DockStyle.Fill;
                m_frm.Controls.Add(pip);
            }
            m_frm.Show();
            return pi;
        }

        /// <summary>
        /// Inits a new plug-in, hands it the feed and starts it, then waits for PluginReady.
        /// </summary>
        public AlertsPlugin Start(string sFeed)
        {
            AlertsPlugin pi = Init();
            Assert.Equal(0u, pi.ProcessServerData(sFeed));
            int nReady = m_nReadyCount;
            Assert.Equal(0u, pi.Start());
            PumpUntil(() => m_nReadyCount > nReady);
            return pi;
        }

        public static void PumpUntil(Func<bool> fDone)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!fDone())
            {
                Assert.True(sw.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static T Find<T>(AlertsPlugin pi, int nPage, string sName) where T : Control
        {
            return (T)pi.Pages[nPage].Controls.Find(sName, true)[0];
        }

        public static ListBox Home(AlertsPlugin pi)
        {
            return Find<ListBox>(pi, 0, "m_lbAlerts");
        }

        public static CheckedListBox Settings(AlertsPlugin pi)
        {
            return Find<CheckedListBox>(pi, 1, "m_clbAlerts");
        }

        public static string[] Names(ListBox lb)
        {
            return lb.Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        public static GabaiXmlData.Alert Alert(AlertsPlugin pi, string sDataId)
        {
            return pi.AlertsList.First(alt => alt.DataId == sDataId);
        }

        /// <summary>
        /// Empty data is refused before anything is swapped, so this probes for a running pass.
        /// </summary>
        public static void WaitIdle(AlertsPlugin pi)
        {
            PumpUntil(() => pi.ProcessServerData("") != (uint)ReturnCode.RC_SYNCHRONIZATION_FAILURE);
        }

        public static object CallPrivate(object oTarget, Type type, string sMethod, params object[] aoArgs)
        {
            return type.GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(oTarget, aoArgs);
        }

        public static string UpdatesFile
        {
            get { return Path.Combine(Util.GetUpdatesXmlDir(), "AlertItems.xml"); }
        }

        /// <summary>
        /// Clears this test host's registry key and feed, which no other host program uses.
        /// </summary>
        public static void ClearSavedState()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\PluginHost\\" + Util.HostName, false);
            File.Delete(UpdatesFile);
        }

        public void Dispose()
        {
            m_frm.Dispose();
            Directory.Delete(m_sPresentDir, true);
            if (Directory.Exists(m_sPresentDir + "-gone"))
            {
                Directory.Delete(m_sPresentDir + "-gone");
            }
        }
    }

    /// <summary>
    /// Each test starts from no saved state, with its own host.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected TestHost m_host = new TestHost();

        protected HostTest()
        {
            TestHost.ClearSavedState();
        }

        public void Dispose()
        {
            m_host.Dispose();
        }
    }
}
