// Stand-in for the host's PluginLib library, which can't be had: only the members that the
// Alerts plug-in and the host example call, written from those callers.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PluginLib
{
    public enum ReturnCode { RC_SUCCESS, RC_FAILURE, RC_INVALID_ARGUMENT, RC_INVALID_STATE, RC_DATA_NOT_FOUND, RC_SYNCHRONIZATION_FAILURE }

    public enum RunState { RS_UNINITIALIZED, RS_INITIALIZED, RS_RUNNING, RS_STOPPED }

    public enum SeverityLevel { SL_INFORMATION, SL_WARNING, SL_ERROR }

    [Flags]
    public enum UserMessageFlags { UMF_DISP_PLGN_ON_OK = 1 }

    public delegate void EventLoggerDelegate(SeverityLevel nSeverity, string sMessage);

    /// <summary>
    /// Implemented by the host program that loads the plug-ins.
    /// </summary>
    public interface IPluginContainer
    {
        void ShowUserMessage(Plugin piSender, string sCaption, string sText, UserMessageFlags nFlags, SeverityLevel nSeverity);
        void PluginReady(Plugin piSender);
        void SwitchPlugin(Plugin piTarget, string sPageName);
    }

    public class PluginException : Exception
    {
        private ReturnCode m_nCode;
        public ReturnCode Code
        {
            get { return m_nCode; }
        }

        public PluginException(ReturnCode nCode, string sMessage)
            : base(sMessage)
        {
            m_nCode = nCode;
        }
    }

    /// <summary>
    /// One page a plug-in shows in the host's window.
    /// </summary>
    public class PluginPage : UserControl
    {
        protected IPluginContainer m_picContainerApp;
        protected string m_sCaption = "";
        protected string m_sPageName = "";

        public string Caption
        {
            get { return m_sCaption; }
        }

        public string PageName
        {
            get { return m_sPageName; }
        }

        public PluginPage()
        {
        }

        public PluginPage(Plugin piParent)
        {
        }

        public virtual uint Init(IPluginContainer picContainerApp)
        {
            m_picContainerApp = picContainerApp;
            return 0;
        }

        public virtual uint Save()
        {
            return 0;
        }

        public virtual uint Stop()
        {
            return 0;
        }
    }

    /// <summary>
    /// Base of every plug-in: its pages, its run state and its settings under the current user's
    /// registry, kept apart for each host program.
    /// </summary>
    public abstract class Plugin
    {
        protected int m_nDisplayOrder;
        protected string m_sCaption = "";
        protected string m_sName = "";
        protected Bitmap m_bmTabImage;
        protected PluginPage[] m_apipPages = new PluginPage[0];
        protected IPluginContainer m_picContainerApp;

        private RunState m_nState = RunState.RS_UNINITIALIZED;
        public RunState State
        {
            get { return m_nState; }
        }

        public string Caption
        {
            get { return m_sCaption; }
        }

        public Bitmap TabImage
        {
            get { return m_bmTabImage; }
        }

        public PluginPage[] Pages
        {
            get { return m_apipPages; }
        }

        public string RegPath
        {
            get { return "Software\\PluginHost\\" + Util.HostName + "\\" + m_sName; }
        }

        public virtual uint Init(IPluginContainer picContainerApp)
        {
            uint uRetCode = 0;
            m_picContainerApp = picContainerApp;
            foreach (PluginPage pip in m_apipPages)
            {
                uRetCode += pip.Init(picContainerApp);
            }
            m_nState = RunState.RS_INITIALIZED;
            return uRetCode;
        }

        public virtual uint ProcessServerData(string sServerData)
        {
            return 0;
        }

        public virtual uint Start()
        {
            if (m_nState == RunState.RS_UNINITIALIZED)
            {
                throw new PluginException(ReturnCode.RC_INVALID_STATE, "Start before Init!");
            }
            m_nState = RunState.RS_RUNNING;
            return 0;
        }

        public virtual uint Stop()
        {
            uint uRetCode = 0;
            foreach (PluginPage pip in m_apipPages)
            {
                uRetCode += pip.Stop();
            }
            m_nState = RunState.RS_STOPPED;
            return uRetCode;
        }

        public virtual uint Save()
        {
            uint uRetCode = 0;
            foreach (PluginPage pip in m_apipPages)
            {
                uRetCode += pip.Save();
            }
            return uRetCode;
        }

        public virtual uint RefreshUI()
        {
            return 0;
        }

        public virtual void CheckForCriticalItems()
        {
        }

        public virtual void NotificationMessageClicked()
        {
        }

        public virtual uint GetActiveItemCount()
        {
            return 0;
        }

        protected void InitStateCheck()
        {
            if (m_nState != RunState.RS_UNINITIALIZED)
            {
                throw new PluginException(ReturnCode.RC_INVALID_STATE, "Plugin already initialized!");
            }
        }

        protected void ProcessServerDataStateCheck()
        {
            if (m_nState == RunState.RS_UNINITIALIZED)
            {
                throw new PluginException(ReturnCode.RC_INVALID_STATE, "Server data before Init!");
            }
        }

        protected ReturnCode ReadProperty(string sSubKey, string sName, out int nValue)
        {
            nValue = 0;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegPath + "\\" + sSubKey))
            {
                object oValue = (rk == null) ? null : rk.GetValue(sName);
                if (!(oValue is int))
                {
                    return ReturnCode.RC_DATA_NOT_FOUND;
                }
                nValue = (int)oValue;
            }
            return ReturnCode.RC_SUCCESS;
        }

        protected ReturnCode WriteProperty(string sSubKey, string sName, object oValue)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegPath + "\\" + sSubKey))
            {
                rk.SetValue(sName, oValue);
            }
            return ReturnCode.RC_SUCCESS;
        }

        protected static ReturnCode ServiceCodeConvert(libTMachInfo.CMachInfo.ReturnCode iretcode, ReturnCode rcFailure)
        {
            return (iretcode == libTMachInfo.CMachInfo.ReturnCode.TMRC_SUCCESS) ? ReturnCode.RC_SUCCESS : rcFailure;
        }

        protected void EventLoggerCallback(SeverityLevel nSeverity, string sMessage)
        {
            Console.Error.WriteLine("[{0}] {1}: {2}", nSeverity, m_sName, sMessage);
        }
    }

    public static class Util
    {
        /// <summary>
        /// The running host program's name, which keeps each host's settings and files apart.
        /// </summary>
        public static string HostName
        {
            get { return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName); }
        }

        /// <summary>
        /// The same name always gives the same id, in every process, from the range Windows
        /// gives registered messages.
        /// </summary>
        public static uint RegisterWindowMessage(string sName)
        {
            uint nHash = 0;
            foreach (char c in sName)
            {
                nHash = nHash * 31 + c;
            }
            return 0xC000 + nHash % 0x4000;
        }

        /// <summary>
        /// Stands in for the Windows broadcast to every top-level window: it says what was sent.
        /// </summary>
        public static void BroadcastMessage(uint nMsg, uint wParam, uint lParam)
        {
            Console.WriteLine("Broadcast message 0x{0:X4} ({1}, {2})", nMsg, wParam, lParam);
        }

        public static string GetUpdatesXmlDir()
        {
            string sDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PluginHost", HostName, "Updates");
            Directory.CreateDirectory(sDir);
            return sDir;
        }
    }
}
