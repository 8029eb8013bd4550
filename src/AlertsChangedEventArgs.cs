/*
 * Carries one change notice from the alerts plugin: what kind of change happened and, for delete
 * and undelete, the alert it concerns.
 */
using System;

namespace Alerts
{
    public class AlertsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// N_ALERT_DELETED and N_ALERT_UNDELETED come with the affected alert; the other two kinds
        /// come with a null alert.
        /// </summary>
        public enum ChangeType { N_SERVER_REFRESH, N_ALERTS_MODIFIED, N_ALERT_DELETED, N_ALERT_UNDELETED }

        public GabaiXmlData.Alert Alert
        {
            get { return m_alt; }
        }
        private GabaiXmlData.Alert m_alt;

        public ChangeType Change
        {
            get { return m_nChangeType; }
        }
        private ChangeType m_nChangeType;

        public AlertsChangedEventArgs(GabaiXmlData.Alert alt, ChangeType nChange)
        {
            m_alt = alt;
            m_nChangeType = nChange;
        }
    }
}
