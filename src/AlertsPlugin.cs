/*
 * Runs the alerts plugin. It parses server XML into an alert dictionary and a machine-dependency
 * dictionary, both keyed by DataId. It checks each alert against those dependencies on a
 * background worker and tells pages about changes through AlertsChanged. Init must come first,
 * because it loads saved state and creates the pages and workers. Start runs the primary pass,
 * which also publishes matching alerts to an RSS file, signals other processes, and merges in the
 * flags loaded from the registry. RefreshUI runs a secondary pass that only reports whether
 * results changed, and Save writes the flags and notification level back to the registry.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PluginLib;
using System.ComponentModel;

namespace Alerts
{
    public class AlertsPlugin : Plugin
    {
        #region Plugin event handling

        /// <summary>
        /// Raised with the sending object, so a page can skip changes it caused itself; refresh and
        /// modify events carry this plugin as sender and a null alert.
        /// </summary>
        public event AlertsChangedEventHandler AlertsChanged;

        /// <summary>
        /// Raises AlertsChanged only when at least one handler is attached; the handlers run on the
        /// calling thread before this returns.
        /// </summary>
        private void OnAlertsChanged(
            object oSender,    // object triggering event or null
            AlertsChangedEventArgs args
            )
        {
            if (AlertsChanged != null)
            {
                AlertsChanged(oSender, args);
            }
        }

        public event NotificationLevelChangedEventHandler NotificationLevelChanged;
        /// <summary>
        /// Public so the settings page, which sets NotificationLevel, can raise the event itself;
        /// the property setter does not raise it.
        /// </summary>
        public void OnNotificationLevelChanged(
            object oSender    // object triggering event or null
            )
        {
            if (NotificationLevelChanged != null)
            {
                NotificationLevelChanged(oSender);
            }
        }

        #endregion

        #region Plugin UI interaction

        public enum NotificationLevelType { NL_ALL_ALERTS, NL_CRITICAL_ALERTS };
        public const NotificationLevelType N_DEF_NOTIFICATION_LEVEL = NotificationLevelType.NL_ALL_ALERTS;

        public NotificationLevelType NotificationLevel
        {
            get { return m_nNotificationLevel; }
            // The setter neither saves nor raises NotificationLevelChanged; Save writes the value
            // to the registry later.
            set { m_nNotificationLevel = value; }
        }
        private NotificationLevelType m_nNotificationLevel;

        /// <summary>
        /// Maps the level to its localized resource text; a value outside the two members, such as
        /// an unrecognized integer cast on load, throws NotSupportedException.
        /// </summary>
        public string NotificationLevelAsString
        {
            get
            {
                string stype = "";
                switch (m_nNotificationLevel)
                {
                    case NotificationLevelType.NL_ALL_ALERTS:
                        stype = Properties.Resources.NotificationLevelAll;
                        break;
                    case NotificationLevelType.NL_CRITICAL_ALERTS:
                        stype = Properties.Resources.NotificationLevelCritical;
                        break;
                    default:
                        throw new NotSupportedException("Unrecognized NotificationLevelType");
                }
                return stype;
            }
        }

        /// <summary>
        /// Valid only after Init, which stores the home page at index 0 and the settings page at
        /// index 1; the cast throws if that order changes.
        /// </summary>
        private HomePage Home
        {
            get { return (HomePage)m_apipPages[0]; }
        }

        private SettingsPage Settings
        {
            get { return (SettingsPage)m_apipPages[1]; }
        }

        #endregion

        #region Private data members

        /// <summary>
        /// Current server alerts keyed by DataId; the background passes change the Alert objects in
        /// it, so their flags can differ from what the XML held.
        /// </summary>
        private Dictionary<string, GabaiXmlData.Alert> m_dictAlerts = new Dictionary<string, GabaiXmlData.Alert>();
        /// <summary>
        /// Machine dependency entries keyed by DataId, which each alert's DependsShow is checked
        /// against.
        /// </summary>
        private Dictionary<string, GabaiXmlData.MachDepends> m_dictMachDepends = new Dictionary<string, GabaiXmlData.MachDepends>();
        /// <summary>
        /// Saved flags keyed by alert id. It starts from the registry subkeys and gets an entry for
        /// each current alert at Save; nothing removes entries, so it can hold ids the server no
        /// longer sends.
        /// </summary>
        private Dictionary<string, AlertPersistData> m_dictAlertPersistData = new Dictionary<string, AlertPersistData>();

        #endregion

        #region Plugin constants

        /// <summary>
        /// Size of the page array built in Init; Home and Settings depend on slots 0 and 1.
        /// </summary>
        private const uint N_UI_PAGES = 2;

        /// <summary>
        /// Subkey names passed to ReadProperty and WriteProperty; each saved alert gets its own
        /// subkey under Data Items, named by its id.
        /// </summary>
        private const string S_DATA_ITEMS = "Data Items";
        private const string S_SETTINGS = "Settings";

        /// <summary>
        /// Value names read and written under those subkeys; renaming one leaves values stored
        /// under the old name unread.
        /// </summary>
        private const string S_DELETED = "Deleted";
        private const string S_NOTIFICATION_LEVEL = "NotificationLevel";
        private const string S_PRESENTED = "Presented";
        private const string S_PUBLISHED_DATA_PATH = "AlertDataPath";
        private const string S_PUBLISHING = "Publishing";
        private const string S_VIEWED = "Viewed";

        #endregion

        #region Constructor and startup code

        public AlertsPlugin() : base()
        {
            m_nDisplayOrder = 200;
            m_sCaption = Properties.Resources.PluginCaption;
            m_sName = "alerts";

            // instance ID in the global scope is important so other app(s) can manipulate us
            string sAlertInstUuid = string.Format("{0}.{1}", "Solvimex.ServiceStation", m_sName);
            // The registered id is kept for the broadcast that the primary pass sends after each
            // successful publish.
            m_nAlertDataPublishedWinMsg = Util.RegisterWindowMessage(sAlertInstUuid);

            m_bmTabImage = Properties.Resources.Newspaper;
        }

        #endregion

        #region Critical item notification

        /// <summary>
        /// Clears any earlier pick, then keeps the first unviewed critical alert met while
        /// enumerating the dictionary, so a click refers to the latest check; when none is found no
        /// message is shown.
        /// </summary>
        public override void CheckForCriticalItems()
        {
            m_altUnviewedCritical = null;

            foreach (GabaiXmlData.Alert alt in AlertsList)
            {
                if (alt.UnviewedCritical)
                {
                    m_altUnviewedCritical = alt;
                    break;
                }
            }

            if (m_altUnviewedCritical != null)
            {
                m_picContainerApp.ShowUserMessage(this, Properties.Resources.PluginCaption, Properties.Resources.ThereAreUnviewedAlerts,
                    UserMessageFlags.UMF_DISP_PLGN_ON_OK, SeverityLevel.SL_WARNING);
            }
        }

        /// <summary>
        /// Selects the stored alert on the home page once and then clears it, so a second click
        /// does nothing until CheckForCriticalItems finds one again.
        /// </summary>
        public override void NotificationMessageClicked()
        {
            if (m_altUnviewedCritical != null)
            {
                Home.SelectAlert(m_altUnviewedCritical);
                m_altUnviewedCritical = null;
            }
        }

        #endregion
        
        #region IAlertsPlugin Members

        /// <summary>
        /// Returns the live values view of the dictionary current at the call; since that
        /// dictionary reference gets replaced, a view held across ProcessServerData or Stop keeps
        /// showing the old alerts.
        /// </summary>
        public Dictionary<string, GabaiXmlData.Alert>.ValueCollection AlertsList
        {
            get { return m_dictAlerts.Values; }
        }

        #region Alert tracking ( macro )

        /// <summary>
        /// Counts an unviewed alert toward the new-alert message; with NL_CRITICAL_ALERTS only
        /// critical ones count. Example: three unviewed alerts, one critical, give 3 under
        /// NL_ALL_ALERTS and 1 under NL_CRITICAL_ALERTS.
        /// </summary>
        public void TrackNewAlerts(GabaiXmlData.Alert alt)
        {
            if (!alt.Viewed)
            {
                if (m_nNotificationLevel == NotificationLevelType.NL_ALL_ALERTS ||
                    (alt.Critical))
                {
                    m_nNewAlertCount++;
                }
            }
        }
        /// <summary>
        /// FilteringCompletedPrimary zeroes this just before it raises the refresh event and reads
        /// it right after, so it counts only TrackNewAlerts calls made by handlers of that event.
        /// </summary>
        private uint m_nNewAlertCount = 0;

        #endregion

        #endregion

        #region User interface event handling

        /// <summary>
        /// Sets the alert's Deleted flag and raises N_ALERT_DELETED or N_ALERT_UNDELETED with the
        /// caller as sender; it returns true whenever it does not throw. The flag reaches the
        /// registry only at the next Save.
        /// </summary>
        public bool DeleteAlert(object oSender, GabaiXmlData.Alert alt, bool bDelete)
        {
            bool bSuccess = true;

            if ( oSender == null || alt == null )
            {
                throw new ArgumentException("null argument!");
            }

            if ( bSuccess )
            {
                alt.Deleted = bDelete;
                AlertsChangedEventArgs.ChangeType nChange = bDelete ?
                    AlertsChangedEventArgs.ChangeType.N_ALERT_DELETED :
                    AlertsChangedEventArgs.ChangeType.N_ALERT_UNDELETED;
                AlertsChangedEventArgs args = new AlertsChangedEventArgs(alt, nChange);
                OnAlertsChanged(oSender, args);
            }
            return bSuccess;
        }

        #endregion

        #region Plugin method overrides

        /// <summary>
        /// Window message id registered in the constructor and broadcast with zero parameters after
        /// a successful publish.
        /// </summary>
        private uint m_nAlertDataPublishedWinMsg;
        
        private GabaiXmlData.Alert m_altUnviewedCritical = null;

        /// <summary>
        /// Delegates to the home page, so Init must have run.
        /// </summary>
        public override uint GetActiveItemCount()
        {
            return Home.GetActiveAlertCount();
        }

        /// <summary>
        /// Each subkey name under Data Items is taken as an alert id. Any nonzero stored value
        /// reads as true and a flag that cannot be read counts as false. A failed enumeration
        /// leaves the dictionary as it is.
        /// </summary>
        private void LoadAlertPersistData()
        {
            libTMachInfo.CMachInfo.ReturnCode iretcode; string[] asSubKeys;
            libTMachInfo.CMachInfo o = new libTMachInfo.CMachInfo();

            iretcode = o.EnumRegSubKeys(out asSubKeys, RegPath + "\\" + S_DATA_ITEMS);
            ReturnCode rc = ServiceCodeConvert(iretcode, ReturnCode.RC_DATA_NOT_FOUND);

            if (iretcode == libTMachInfo.CMachInfo.ReturnCode.TMRC_SUCCESS)
            {
                int nValue;
                AlertPersistData apd;

                foreach (string sGabaiDataId in asSubKeys)
                {
                    apd = new AlertPersistData(sGabaiDataId);

                    rc = ReadProperty(S_DATA_ITEMS + "\\" + sGabaiDataId, S_DELETED, out nValue);
                    apd.Deleted = (rc == ReturnCode.RC_SUCCESS) ? (nValue != 0) : false;

                    rc = ReadProperty(S_DATA_ITEMS + "\\" + sGabaiDataId, S_PRESENTED, out nValue);
                    apd.Presented = (rc == ReturnCode.RC_SUCCESS) ? (nValue != 0) : false;

                    rc = ReadProperty(S_DATA_ITEMS + "\\" + sGabaiDataId, S_VIEWED, out nValue);
                    apd.Viewed = (rc == ReturnCode.RC_SUCCESS) ? (nValue != 0) : false;

                    m_dictAlertPersistData[sGabaiDataId] = apd;
                }
            }
        }

        /// <summary>
        /// A level that cannot be read falls back to N_DEF_NOTIFICATION_LEVEL.
        /// </summary>
        private void LoadPersistData()
        {
            LoadAlertPersistData();

            int nValue;
            ReturnCode rc = ReadProperty(S_SETTINGS, S_NOTIFICATION_LEVEL, out nValue);
            m_nNotificationLevel = (rc == ReturnCode.RC_SUCCESS) ? (NotificationLevelType)nValue : N_DEF_NOTIFICATION_LEVEL;
        }

        /// <summary>
        /// Loads saved state, builds the two pages, runs base.Init and only then creates the two
        /// workers, so a failure at any earlier step leaves the workers unset. A PluginException
        /// code is returned as it is, and any other exception becomes RC_FAILURE.
        /// </summary>
        public override uint Init(IPluginContainer picContainerApp)
        {
            uint uRetCode = 0;

            try
            {
                InitStateCheck();
                LoadPersistData();

                m_apipPages = new PluginPage[N_UI_PAGES];
                m_apipPages[0] = new HomePage(this);
                m_apipPages[1] = new SettingsPage(this);

                uRetCode = base.Init(picContainerApp);

                // Both workers accept CancelAsync, which Stop uses; their completion handlers are
                // raised through the synchronization context current when RunWorkerAsync is
                // called.
                m_bgwFilterAlertsPrimary = new BackgroundWorker();
                m_bgwFilterAlertsPrimary.WorkerSupportsCancellation = true;
                m_bgwFilterAlertsPrimary.DoWork += FilterAlertsPrimaryWorker;
                m_bgwFilterAlertsPrimary.RunWorkerCompleted += FilteringCompletedPrimary;

                m_bgwFilterAlertsSecondary = new BackgroundWorker();
                m_bgwFilterAlertsSecondary.WorkerSupportsCancellation = true;
                m_bgwFilterAlertsSecondary.DoWork += FilterAlertsSecondaryWorker;
                m_bgwFilterAlertsSecondary.RunWorkerCompleted += FilteringCompletedSecondary;
            }
            catch (PluginException pex)
            {
                uRetCode = (uint) (pex.Code);
            }
            catch (Exception)
            {
                uRetCode = ((uint )ReturnCode.RC_FAILURE);
            }
            return uRetCode;
        }

        /// <summary>
        /// Empty input throws a PluginException, which the caller turns into a return code.
        /// Anything thrown inside the try, including the invalid-data PluginException, is logged
        /// here and thrown on, so the caller gets its code and the earlier data stays in place.
        /// </summary>
        private void ProcessXmlData(string sServerData)
        {
            // A null string throws NullReferenceException here, which ProcessServerData turns into
            // RC_FAILURE.
            if (sServerData.Length == 0)
            {
                throw new PluginException(ReturnCode.RC_INVALID_ARGUMENT, "sServerData cannot be empty!");
            }

            GabaiXmlData.Processor g = new GabaiXmlData.Processor();

            try
            {
                // If the reader cannot be created, the method returns without error and the
                // earlier dictionaries stay.
                if (g.CreateXmlReader(sServerData))
                {
                    // The callbacks are set before ReadXmlData so item selection and logging apply
                    // while parsing.
                    g.InterestedInItemCallback = InterestedInItemCallback;
                    g.EventLoggerCallback = EventLoggerCallback;

                    if (!(g.ReadXmlData()))
                    {
                        throw new PluginException(ReturnCode.RC_FAILURE, "Invalid server XML data!");
                    }

                    // The publish date is recorded before the lists are copied, so it changes even
                    // if a duplicate id then throws.
                    m_dtGabaiXmlPubDate = g.PublishDate;

                    // The dictionaries are replaced, not cleared, and only once both are filled. A
                    // duplicate DataId throws inside Add, which leaves the earlier load in place.
                    Dictionary<string, GabaiXmlData.Alert> dictAlerts = new Dictionary<string, GabaiXmlData.Alert>(g.AlertsList.Count);
                    foreach (GabaiXmlData.Alert alt in g.AlertsList)
                    {
                        dictAlerts.Add(alt.DataId, alt);
                    }

                    Dictionary<string, GabaiXmlData.MachDepends> dictMachDepends = new Dictionary<string,GabaiXmlData.MachDepends>(g.MachDependsList.Count);
                    foreach ( GabaiXmlData.MachDepends md in g.MachDependsList )
                    {
                        dictMachDepends.Add(md.DataId, md);
                    }

                    m_dictAlerts = dictAlerts;
                    m_dictMachDepends = dictMachDepends;
                }
            }
            catch (Exception ex)
            {
                string sError = string.Format("Error processing Alert XML data [{0}]", ex.Message);
                EventLoggerCallback(SeverityLevel.SL_ERROR, sError);
                throw;
            }
            finally
            {
                g.CloseXmlReader();
            }
        }

        /// <summary>
        /// Starts a secondary pass only while running and with both workers idle; otherwise the
        /// request is dropped, and the return is 0 either way.
        /// </summary>
        public override uint RefreshUI()
        {
            uint uRetCode = 0;

            if (State == RunState.RS_RUNNING &&
                !m_bgwFilterAlertsPrimary.IsBusy && !m_bgwFilterAlertsSecondary.IsBusy)
            {
                m_bgwFilterAlertsSecondary.RunWorkerAsync();
            }
            return uRetCode;
        }

        /// <summary>
        /// Server data is refused with RC_SYNCHRONIZATION_FAILURE while either worker runs, so the
        /// dictionaries are not replaced during a pass.
        /// </summary>
        public override uint ProcessServerData(string sServerData)
        {
            uint uRetCode = 0;

            try
            {
                ProcessServerDataStateCheck();
                if (m_bgwFilterAlertsPrimary.IsBusy || m_bgwFilterAlertsSecondary.IsBusy)
                {
                    uRetCode = ((uint)(ReturnCode.RC_SYNCHRONIZATION_FAILURE));
                }
                else
                {
                    ProcessXmlData(sServerData);
                }
            }
            catch (PluginException plex)
            {
                uRetCode = ((uint)(plex.Code));
            }
            catch (Exception)
            {
                uRetCode = ((uint)(ReturnCode.RC_FAILURE));
            }
            return uRetCode;
        }

        /// <summary>
        /// Returns true only for machine_depends and user_alert items; every other item name gives
        /// false.
        /// </summary>
        private static bool InterestedInItemCallback(string sItem)
        {
            bool bInterested = false;

            switch (sItem)
            {
                case "machine_depends":
                case "user_alert":
                    bInterested = true;
                    break;
            }
            return bInterested;
        }
        
        #region Background worker code

        /// <summary>
        /// Checks each alert's DependsShow against the machine dependencies, with a new
        /// FilterDepends for each alert. Marketing alerts only get DependenciesMet set. Other
        /// alerts can have Presented raised but never cleared, and each change in their
        /// DependenciesMet is counted. Example: one alert going from unmet to met and one staying
        /// met give nChangeCount 1. Returns false once cancellation is seen, leaving the later
        /// alerts unfiltered.
        /// </summary>
        private bool FilterAlerts(out int nChangeCount, BackgroundWorker bgwFilter)
        {
            bool bWorkerClear = true;
            nChangeCount = 0;

            FilterLib.FilterDepends fd; bool bDependenciesMet;

            foreach (GabaiXmlData.Alert alt in m_dictAlerts.Values)
            {
                fd = new FilterLib.FilterDepends();
                fd.EventLoggerCallback = EventLoggerCallback;

                bDependenciesMet = fd.CheckDepends(alt.DependsShow, m_dictMachDepends);

                // Marketing alerts stay out of the change count and skip the cancellation check.
                if (alt.Marketing)
                {
                    alt.DependenciesMet = bDependenciesMet;
                    continue;   // bail early !
                }

                // only update Presented attribute if true!
                if (bDependenciesMet)
                {
                    alt.Presented = bDependenciesMet;
                }

                if (bDependenciesMet != alt.DependenciesMet)
                {
                    nChangeCount++;
                    alt.DependenciesMet = bDependenciesMet;
                }

                // Cancellation is checked only after a non-marketing alert is handled, so a stop
                // request waits for the current alert.
                if (bgwFilter.CancellationPending)
                {
                    bWorkerClear = false;
                    break;
                }
            }

            return bWorkerClear;
        }
        
        /// <summary>
        /// Filters, publishes, and then copies saved flags onto the alerts; setting Cancel makes
        /// the completion handler see Cancelled.
        /// </summary>
        private void FilterAlertsPrimaryWorker(
                object oSender, DoWorkEventArgs args)
        {
            BackgroundWorker bgw = (BackgroundWorker)oSender;

            int nDummy;
            bool bWorkerState = FilterAlerts(out nDummy, bgw);
            if (bWorkerState)
            {
                // Other processes are signaled only when the file and its registry path were both
                // written.
                if (PublishExtConsumerData())
                {
                    Util.BroadcastMessage(m_nAlertDataPublishedWinMsg, 0, 0);
                }

                // Persist state has been updated and could be published; time to pull
                // the computed state attributes into the Gabai data Xml DOM:

                foreach (AlertPersistData apd in m_dictAlertPersistData.Values)
                {
                    try
                    {
                        GabaiXmlData.Alert alt = m_dictAlerts[apd.DataId];

                        // Deleted and Viewed are overwritten from the saved entry, while Presented
                        // is only raised, so an alert this pass presented stays presented; alerts
                        // without a saved entry keep their parsed flags.
                        alt.Deleted = apd.Deleted;
                        if (apd.Presented)
                        {
                            alt.Presented = apd.Presented;
                        }
                        alt.Viewed = apd.Viewed;
                    }
                    catch (KeyNotFoundException)
                    {
                        // item no longer on server
                    }
                }

                args.Result = 0;  // normal (any non-zero value indicates failure)
            }
            else // canceled
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Writes one RSS item per alert with DependenciesMet, marketing alerts included, to
        /// AlertItems.xml in the updates directory, then stores the path under Publishing. Returns
        /// true only when all of that succeeds; a PluginException fails quietly and any other
        /// exception is logged as a warning.
        /// </summary>
        private bool PublishExtConsumerData()
        {
            bool bPublished = false;

            try
            {
                string sFilePath =
                    Util.GetUpdatesXmlDir() + "\\AlertItems.xml";

                RssXmlPublisher rpub = new RssXmlPublisher(DateTime.Now, sFilePath);

                rpub.BeginPublishing(
                    "Gabai alert data item list generated by the TSS Alerts plugin module.",
                    "1.0",  // generated by form plugin version (may be immaterial)
                    "Gabai Alert Data Items",  // channel title
                    "Alert message data items that apply to this system.");  // channel description

                foreach (GabaiXmlData.Alert alt in m_dictAlerts.Values)
                {
                    if (alt.DependenciesMet)
                    {
                        Dictionary<string, string> dictAttribs = new Dictionary<string, string>();
                        dictAttribs.Add("data_id", alt.DataId);

                        string sGabaiData = "Alert Message Data Item: " + alt.Name;
                        rpub.WriteChannelItem(sGabaiData, dictAttribs);
                    }
                }

                rpub.EndPublishing();

                WriteProperty(S_PUBLISHING, S_PUBLISHED_DATA_PATH, sFilePath);
                bPublished = true;
            }
            catch (PluginException)
            {
            }
            catch (Exception ex)
            {
                EventLoggerCallback(SeverityLevel.SL_WARNING, ex.ToString());
            }

            return bPublished;
        }

        /// <summary>
        /// Same filtering as the primary pass, without publishing or flag merging; the change count
        /// becomes the result.
        /// </summary>
        private void FilterAlertsSecondaryWorker(
                        object oSender, DoWorkEventArgs args)
        {
            BackgroundWorker bgw = (BackgroundWorker)oSender;

            int nChangeCount;
            bool bWorkerState = FilterAlerts(out nChangeCount, bgw);
            if (bWorkerState)
            {
                args.Result = nChangeCount;
            }
            else // canceled
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// PluginReady is called on every completion, including a canceled or failed one; the
        /// refresh event and the new-alert message follow only a full pass.
        /// </summary>
        private void FilteringCompletedPrimary(
            object oSender, RunWorkerCompletedEventArgs args)
        {
            if (!args.Cancelled && args.Error == null)
            {
                m_nNewAlertCount = 0;
                AlertsChangedEventArgs args1 = new AlertsChangedEventArgs(null, AlertsChangedEventArgs.ChangeType.N_SERVER_REFRESH);
                OnAlertsChanged(this, args1);

                if (m_nNewAlertCount > 0)
                {
                    string sNewAlert;

                    // One new alert uses its own resource string; two or more go through a format
                    // string with the count.
                    if (m_nNewAlertCount == 1)
                    {
                        sNewAlert = Properties.Resources.YouHaveOneNewAlert;
                    }
                    else
                    {
                        sNewAlert = String.Format(Properties.Resources.YouHaveNewAlerts, m_nNewAlertCount);
                    }
                    m_picContainerApp.ShowUserMessage(this, Properties.Resources.PluginCaption,
                        sNewAlert, UserMessageFlags.UMF_DISP_PLGN_ON_OK, SeverityLevel.SL_INFORMATION);
                }
            }

            m_picContainerApp.PluginReady(this);
        }

        private void FilteringCompletedSecondary(
            object oSender, RunWorkerCompletedEventArgs args)
        {
            // These checks must come before reading Result, which throws when the work was
            // canceled or failed.
            if (args.Cancelled) { return; }
            if (args.Error != null) { return; }

            int nChangeCount = (int)args.Result;
            // A pass with no changed alerts raises nothing.
            if (nChangeCount > 0)
            {
                AlertsChangedEventArgs args1 = new AlertsChangedEventArgs(null, AlertsChangedEventArgs.ChangeType.N_ALERTS_MODIFIED);
                OnAlertsChanged(this, args1);
            }
        }

        #endregion

        /// <summary>
        /// The primary worker is started only by Start and the secondary only by RefreshUI; each
        /// start requires both to be idle, so the two never filter at once.
        /// </summary>
        private BackgroundWorker m_bgwFilterAlertsPrimary;
        private BackgroundWorker m_bgwFilterAlertsSecondary;

        /// <summary>
        /// StorePersistData runs first so current alert flags overwrite the ones loaded at startup.
        /// Saved entries for alerts no longer in the data are kept and written again.
        /// </summary>
        public override uint Save()
        {
            uint uRetCode = 0;

            try
            {
                uRetCode = StorePersistData();

                // flush to registry
                foreach (AlertPersistData apd in m_dictAlertPersistData.Values)
                {
                    string sSubKey;
                    int nValue;

                    sSubKey = S_DATA_ITEMS + "\\" + apd.DataId;

                    // Flags are stored as 1 or 0, matching the nonzero test in
                    // LoadAlertPersistData.
                    nValue = apd.Deleted ? 1 : 0;
                    WriteProperty(sSubKey, S_DELETED, nValue);

                    nValue = apd.Presented ? 1 : 0;
                    WriteProperty(sSubKey, S_PRESENTED, nValue);

                    nValue = apd.Viewed ? 1 : 0;
                    WriteProperty(sSubKey, S_VIEWED, nValue);
                }

                // The level is stored as its integer value, which LoadPersistData casts back.
                WriteProperty(S_SETTINGS, S_NOTIFICATION_LEVEL, (int)m_nNotificationLevel);

                // The base code is added to StorePersistData's, which is always 0, so a nonzero
                // base code comes back unchanged.
                uRetCode += base.Save();
            }
            catch (PluginException plex)
            {
                uRetCode = ((uint)(plex.Code));
            }
            catch (Exception)
            {
                uRetCode = ((uint)(ReturnCode.RC_FAILURE));
            }
            return uRetCode;
        }

        /// <summary>
        /// Calls base.Start first and then starts the primary pass; a busy worker gives
        /// RC_SYNCHRONIZATION_FAILURE and no new pass.
        /// </summary>
        public override uint Start()
        {
            uint uRetCode = 0;

            try
            {
                uRetCode = base.Start();
                if (m_bgwFilterAlertsPrimary.IsBusy || m_bgwFilterAlertsSecondary.IsBusy)
                {
                    // something gone terribly wrong...
                    uRetCode = ((uint)(ReturnCode.RC_SYNCHRONIZATION_FAILURE));
                }
                else
                {
                    m_bgwFilterAlertsPrimary.RunWorkerAsync();
                }
            }
            catch (PluginException plex)
            {
                uRetCode = ((uint)(plex.Code));
            }
            catch (Exception)
            {
                uRetCode = ((uint)(ReturnCode.RC_FAILURE));
            }
            return uRetCode;
        }

        public override uint Stop()
        {
            uint uRetCode = 0;

            try
            {
                uRetCode = base.Stop();

                // CancelAsync only requests a stop; a running pass ends at its next cancellation
                // check in FilterAlerts.
                if (m_bgwFilterAlertsPrimary.IsBusy)
                {
                    m_bgwFilterAlertsPrimary.CancelAsync();
                }
                if (m_bgwFilterAlertsSecondary.IsBusy)
                {
                    m_bgwFilterAlertsSecondary.CancelAsync();
                }

                // Only the server data is dropped. The persist dictionary stays, so a Save after
                // Stop still writes every known flag. The dictionaries are replaced, not cleared,
                // so a pass still running keeps enumerating the ones it started with.
                m_dictAlerts = new Dictionary<string, GabaiXmlData.Alert>();
                m_dictMachDepends = new Dictionary<string, GabaiXmlData.MachDepends>();
            }
            catch (PluginException plex)
            {
                uRetCode = ((uint)(plex.Code));
            }
            catch (Exception)
            {
                uRetCode = ((uint)(ReturnCode.RC_FAILURE));
            }
            return uRetCode;
        }

        /// <summary>
        /// Overwrites or adds the saved entry of every current alert with a new object holding its
        /// flags, and leaves entries for other ids untouched. Always returns 0.
        /// </summary>
        private uint StorePersistData()
        {
            uint uRetCode = 0;

            // populate the dictionary from the data store; we load initially; update
            // the attributes in the dictionary; and store back the whole package
            // at save time; here we harvest the data we have computed

            AlertPersistData apd;
            foreach (GabaiXmlData.Alert alt in AlertsList)
            {
                apd = new AlertPersistData(alt.DataId);

                // harvest the persist state attribute members
                apd.Deleted = alt.Deleted;
                apd.Presented = alt.Presented;
                apd.Viewed = alt.Viewed;

                m_dictAlertPersistData[alt.DataId] = apd;
            }

            return uRetCode;
        }

        private static TraceSource tsTracer = new TraceSource("Alerts.AlertsPlugin");

        #endregion

        /// <summary>
        /// Publish date of the last parsed server data.
        /// </summary>
        private DateTime m_dtGabaiXmlPubDate;
    }
}
